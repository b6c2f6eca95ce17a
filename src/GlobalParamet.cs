/*
 * Holds read-only constants shared across the app: a class ID, a version string, the service base
 * URL and the names under which login settings are kept.
 */
using UnityEngine;
public class GlobalParamet {

    public static readonly int nClassID = 99;

    //注册表记录的key值
    public static readonly string sVersion = "1.0.0";

    //建模拉取接口
    public static readonly string sServiceUrl = "http://api.modelservice.example/3d/";

    /// <summary>
    /// Each sReg field holds a lookup name, not the stored value itself.
    /// </summary>
    public static readonly string sRegUserName = "UserName";
    public static readonly string sRegPassword = "PassWord";
    public static readonly string sRegRememberPassword = "RememberPassword";
    public static readonly string sRegLoginWarning = "LoginWarning";
    public static readonly string sRegSubSystemUser = "SystemUser";
    public static readonly string sRegSubSystemPassword = "SystemCode";
}
