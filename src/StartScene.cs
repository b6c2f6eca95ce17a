/*
 * Controls the entry scene. StartUp's Awake finds the main canvas and then Init writes the version
 * label. Start asks NetManager for a version check, and CheckCallBack decides what to show. A
 * reply with Code 1 fills in and shows the version panel and stores the download URL in sDownUrl.
 * The login view is activated on every path.
 */
using LitJson;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 控制整个系统入口场景及流程
/// </summary>
public class StartScene : StartUp
{
    public Transform objVersionInfo;
    public GameObject objLoginView;

    public Text version1;
    public Text version2;
    public Text version3;
    public Text version4;

    public static string sDownUrl;

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Init()
    {
        version3.text = "示例教育--V" + GlobalParamet.sVersion;
    }

    void Start()
    {
        MonoSingleton<NetManager>.Instance.CheckVersion(GlobalParamet.nClassID, GlobalParamet.sVersion, CheckCallBack);
    }

    void DelayEnter()
    {
        objLoginView.SetActive(true);
    }

    IEnumerator CheckCallBack(string json, string remark)
    {
        if (!string.IsNullOrEmpty(json))
        {
            JsonData jd = JsonMapper.ToObject(json);
            if (jd["Code"].ToString() == "1")
            {
                string newvsesion = jd["Data"]["Description"].ToString();
                sDownUrl = jd["Data"]["DownLoadUrl"].ToString();
                objVersionInfo.Find("BottomPanel/Text").GetComponent<Text>().text = newvsesion;
                objVersionInfo.gameObject.SetActive(true);
            }
            else
            {
                // A reply whose Code is not 1 shows the login view after one second.
                yield return new WaitForSeconds(1f);
                objLoginView.SetActive(true);
            }
        }
        // Every path reaches this point, including the one that showed the update panel, so the
        // login view is always activated two seconds later. A null or empty reply waits only here.
        yield return new WaitForSeconds(2f);
        if (objLoginView != null)
        {
            objLoginView.SetActive(true);
        }

        yield return new WaitForEndOfFrame();
    }
}
