/// <summary>
/// 课程状态
/// </summary>
public enum ClassItemState
{
    未下载,
    下载中,
    解压中,
    已下载,
    更新中,
    无权限,
    开发中,
    Authority,
    未授权
}
