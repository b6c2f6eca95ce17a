using UnityEngine.UI;

/// <summary>
/// 鼠标悬停时切换的Toggle
/// </summary>
public class Toggle_Extend : Toggle
{
}
