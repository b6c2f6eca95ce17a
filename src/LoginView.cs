/*
 * Runs a login screen: it wires up the user name, password, remember-password toggle, register
 * button and a warning panel, then sends credentials through NetManager's Login with LoginCallBack
 * as the reply handler. Remembered values live in PlayerPrefs under GlobalParamet keys, and the
 * stored password is kept in its EncryptAES3D form. Until one login has succeeded, pressing login
 * opens the warning panel, and only its Yes button sends the request. A successful reply stores
 * the credentials and the returned Data in GameState, sets the warning flag and loads MainScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using LitJson;
using UnityEngine.SceneManagement;
using BelnoTia.Common.DEncrypt;

public class LoginView : MonoBehaviour
{

    InputField userName;
    InputField passWord;
    Text Tip;
    /// <summary>
    /// Tracks which field Tab focused last: true means the password field, so the next Tab goes
    /// back to the user name.
    /// </summary>
    bool bIsFouce = false;
    Button btnLogin;

    public Sprite normal;
    public Sprite error;
    public Transform objWarning;
    /// <summary>
    /// Written with the typed user name each time validation passes, before any server reply, so it
    /// can hold a name whose login later fails.
    /// </summary>
    public static string sName;
    Button registerBtn;
    static UnityEngine.Events.UnityAction<bool> dg;

    private void Awake()
    {
        registerBtn = transform.Find("BottomPanel/RegisterBtn").GetComponent<Button>();
        registerBtn.onClick.AddListener(OnRegisterClick);

        userName = transform.Find("BottomPanel/UserName").GetComponent<InputField>();
        passWord = transform.Find("BottomPanel/Password").GetComponent<InputField>();
        Tip = transform.Find("BottomPanel/Tip").GetComponent<Text>();
        Toggle togRememberPassword = transform.Find("BottomPanel/SavePassword").GetComponent<Toggle>();
        // Writes "1" or "0" for the remember flag, and unchecking also wipes the stored password
        // at once rather than at the next login.
        togRememberPassword.onValueChanged.AddListener((value) =>
        {
            PlayerPrefs.SetString(GlobalParamet.sRegRememberPassword, (value) ? "1" : "0");
            if (value == false)
            {
                PlayerPrefs.SetString(GlobalParamet.sRegPassword, string.Empty);
            }
        });
        // The listener is already attached here, so if this assignment changes the toggle, the
        // listener runs and rewrites the flag, and possibly clears the password.
        togRememberPassword.isOn = GetRegeditState(GlobalParamet.sRegRememberPassword, "1");

        btnLogin = transform.Find("BottomPanel/btnLogin").GetComponent<Button>();
        btnLogin.onClick.AddListener( () =>
        {
            // A mouse click hides any old tip before validating, while Enter in Update calls
            // OnClickByLogin directly.
            ShowTip(string.Empty, Color.red);
            OnClickByLogin();
        });

        // Pressing either field hides the tip and resets both field sprites to normal.
        UITool.AddTriggersListener(userName.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerDown, data =>
        {
            InputClickEffect();
        });

        UITool.AddTriggersListener(passWord.gameObject, UnityEngine.EventSystems.EventTriggerType.PointerDown, data =>
        {
            InputClickEffect();
        });
    }

    public void OnRegisterClick()
    {
        if (!string.IsNullOrEmpty(NetManager.registerURL))
        {
            Application.OpenURL(NetManager.registerURL);
        }
    }

    /// <summary>
    /// Returns true only on an exact match, so with sValue "1", a stored "1" gives true, while "0",
    /// any other text or a missing key gives false.
    /// </summary>
    private bool GetRegeditState(string sKey, string sValue)
    {
        string sGetValue = PlayerPrefs.GetString(sKey);
        if (string.IsNullOrEmpty(sGetValue))
        {
            return false;
        }
        if (sGetValue == sValue)
        {
            return true;
        }
        return false;

    }

    void InputClickEffect()
    {
        ShowTip(string.Empty, Color.red);
        passWord.GetComponent<Image>().sprite = normal;
        userName.GetComponent<Image>().sprite = normal;
    }

    // Use this for initialization
    void Start()
    {
        string sUserName = PlayerPrefs.GetString(GlobalParamet.sRegUserName);
        // The stored value was written by EncryptAES3D in LoginCallBack, or set empty when
        // remembering is off.
        string sPassWord = AesManagedHelper.DecryptAES3D(PlayerPrefs.GetString(GlobalParamet.sRegPassword));
        if (sUserName != null && sUserName != string.Empty)
        {
            userName.text = sUserName;
        }
        // The password is restored only while the remember flag is "1", even if an encrypted value
        // is still stored.
        if (GetRegeditState(GlobalParamet.sRegRememberPassword, "1")
            && sPassWord != null
            && sPassWord != string.Empty)
        {
            passWord.text = sPassWord;
        }

        userName.ActivateInputField();

        // for warning button
        objWarning.Find("btnYes").GetComponent<Button>().onClick.AddListener(() =>
        {
            btnLogin.interactable = false;
            MonoSingleton<NetManager>.Instance.Login(userName.text, passWord.text, GlobalParamet.nClassID, GlobalParamet.sVersion, LoginCallBack, string.Empty);
        });
        objWarning.Find("btnNo").GetComponent<Button>().onClick.AddListener(() =>
        {
            objWarning.gameObject.SetActive(false);
        });

    }

    // Update is called once per frame
    void Update()
    {
        // Tab alternates focus: starting false, the first press focuses the password field and
        // sets true, and the next press returns to the user name.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            if (bIsFouce)
            {
                userName.ActivateInputField();
                bIsFouce = false;
            }
            else
            {
                passWord.ActivateInputField();
                bIsFouce = true;
            }
        }
        // Requiring an interactable button stops Enter from sending a second request while one is
        // still pending.
        if ((Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return)) && btnLogin.interactable)
        {
            OnClickByLogin();
        }
    }
    void ShowTip(string tip, Color color)
    {
        Tip.text = tip;
        Tip.color = color;

        // An empty tip shrinks to scale 0 over 0.5 seconds, and any other text grows to scale 1.
        if (tip != string.Empty)
        {
            Tip.transform.DOScale(1f, 0.5f);
        }
        else
        {
            Tip.transform.DOScale(0f, 0.5f);
        }
    }
    /// <summary>
    /// The user name is checked first, so with both fields empty only its message shows.
    /// </summary>
    void OnClickByLogin()
    {
        string tip = string.Empty;
        if (userName.text == string.Empty)
        {
            tip = "用户名不能为空!";
        }
        else if (passWord.text == string.Empty)
        {
            tip = "密码不能为空!";
        }
        if (tip != string.Empty)
        {
            ShowTip(tip, Color.red);
            return;
        }
        sName = userName.text;
        // The warning flag is "1" only after a successful login, so a first login attempt on this
        // device opens the warning panel instead.
        if (GetRegeditState(GlobalParamet.sRegLoginWarning, "1"))
        {

            btnLogin.interactable = false;
            ShowTip("登录中...", Color.green);
            MonoSingleton<NetManager>.Instance.Login(userName.text, passWord.text, GlobalParamet.nClassID, GlobalParamet.sVersion, LoginCallBack, string.Empty);

        }
        else
        {
            objWarning.gameObject.SetActive(true);
        }
    }


    /// <summary>
    /// A null json only re-enables the button and shows no tip.
    /// </summary>
    IEnumerator LoginCallBack(string json, string remark)
    {
        if (json == null)
        {
            btnLogin.interactable = true;
        }
        else
        {
            Debug.Log("Login callback");
            JsonData jd = JsonMapper.ToObject(json);
            // Only a Code of "1" counts as success, and any other code takes the Msg branch.
            if (jd["Code"].ToString() == "1")
            {
                //数据处理
                PlayerPrefs.SetString(GlobalParamet.sRegUserName, userName.text);
                if (GetRegeditState(GlobalParamet.sRegRememberPassword, "1"))
                {
                    PlayerPrefs.SetString(GlobalParamet.sRegPassword, AesManagedHelper.EncryptAES3D(passWord.text));
                }
                else {
                    PlayerPrefs.SetString(GlobalParamet.sRegPassword, string.Empty);
                }
                
                GameState.sUserName = userName.text;
                GameState.sPassword = passWord.text;
                GameState.sKey = jd["Data"].ToString();

                // save login attemp
                PlayerPrefs.SetString(GlobalParamet.sRegLoginWarning, "1");

                objWarning.gameObject.SetActive(false);
               
                // Waits for the end of the frame before switching scenes.
                yield return new WaitForEndOfFrame();

                Debug.Log("Jump");            
                
                SceneManager.LoadScene("MainScene");
            }
            else
            {
                ShowTip(jd["Msg"].ToString(), Color.red);
                btnLogin.interactable = true;
            }
        }
        // Hides the warning panel after every path, including a null reply or a failed login.
        objWarning.gameObject.SetActive(false);
    }
}
