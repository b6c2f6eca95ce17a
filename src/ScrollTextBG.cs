/*
 * Scrolls the notice text leftward every frame, but only when NetManager.scrollNews already holds
 * text at Start; text that arrives later is never shown. The text's width is set from its
 * character count, and the text jumps back to its starting position once it has moved past the
 * left bound.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollTextBG : MonoBehaviour
{
    public float speed = 2;
    private Vector3 originPos;
    public Text text;

    private bool isShow;

    private RectTransform rectText;
    private float textLength;

    void Awake()
    {
        rectText = text.GetComponent<RectTransform>();
    }

    void Start()
    {
        if (!string.IsNullOrEmpty(NetManager.scrollNews))
        {
            SetTextSizeAndContent(NetManager.scrollNews);
            originPos = text.transform.localPosition;
            isShow = true;
        }
    }

    void Move()
    {
        if (!isShow)
        {
            return;
        }
        text.transform.Translate(-Time.deltaTime * speed, 0, 0);
        // Movement is scaled by deltaTime, so speed is per second. For example, with originPos.x
        // at 400 and textLength at 600, the text resets once x drops below -1000.
        if (text.transform.localPosition.x < -originPos.x - textLength)
        {
            text.transform.localPosition = originPos;
        }
    }

    void Update()
    {
        Move();
    }

    void SetTextSizeAndContent(string content)
    {
        int num = content.Length;
        // The width estimate counts every character as fontSize wide, so 20 characters at size 24
        // give 480.
        textLength = num * this.text.fontSize;
        rectText.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, textLength);
        this.text.text = content;
    }


}
