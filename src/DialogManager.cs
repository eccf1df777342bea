using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Singleton; each Awake overwrites Instance, so the last DialogManager to wake is the one callers
/// reach.
/// </summary>
public class DialogManager : MonoBehaviour {

    public static DialogManager Instance;                   // a инстанция объекта в игре

    [Header("Canvas Group МЕНЮ ДИАЛОГ")]
    public CanvasGroup bgCg;                                // канвас группа меню диалог БЕККА
    [Header("Склад звездных систем")]
    public RectTransform bajoRt;                            // pectTransform Багая
    public RectTransform capoRt;                            // pectTransform Кэпо
    public RectTransform doitRt;                            // pectTransform До
    public RectTransform echoRt;                            // pectTransform Эхо
    public RectTransform infoRt;                            // pectTransform информация об ошибки
    public RectTransform creditsRt;                         // pectTransform на создателя игры

    [Header("Info Error Text")]
    public Text reqText;                                    // text of the info message
    private RectTransform openDialog;                       // any open dialog RectTransform.
    private bool inAction;                                  // is System action running?

    /// <summary>
    /// True from the first frame of an open animation until a close animation finishes; assignments
    /// are ignored.
    /// </summary>
    public bool isDlgOpen { get { return openDialog != null; } set { } }

    private void Awake() {
        // установили instance конкретного объекта в игре
        Instance = this;
    }

    // Открывает Диалоговое Меню Покупки
    public void OpenIAPDialog(string name)
    {
        // While any open or close animation runs, new requests are dropped, not queued.
        if (inAction) { return; }
        // выбираем звёздную сиситему по имени, вызывая нужную кроутину с анимацией меню
        switch (name)
        {
            case "bajo":    StartCoroutine(DialogOpenCoroutine(bajoRt, 0.66f)); break;
            case "capo":    StartCoroutine(DialogOpenCoroutine(capoRt, 0.66f)); break;
            case "doit":    StartCoroutine(DialogOpenCoroutine(doitRt, 0.66f)); break;
            case "echo":    StartCoroutine(DialogOpenCoroutine(echoRt, 0.66f)); break;
        }
    }

    // Открывает Диалоговое Меню Сообщения
    public void OpenInfoDialog(string msg)
    {
        if (inAction) { return; }
        // Text is set before the animation so the message is already in place as the dialog scales
        // up.
        reqText.text = msg;
        StartCoroutine(DialogOpenCoroutine(infoRt, 0.66f));
    }

    // Открывает Диалоговое Меню Создателя
    public void OpenCreditsDialog()
    {
        if (inAction) { return; }
        StartCoroutine(DialogOpenCoroutine(creditsRt, 0.66f));
    }

    // Закрывает Диалоговое Меню
    public void CloseOpenDialog()
    {
        // With nothing open there is nothing to close.
        if (inAction || openDialog == null) { return; }
        StartCoroutine(DialogCloseCoroutine(openDialog, 0.2f));
    }

    // Покупка Звёздных Систем
    public void IAPBuy(string name)
    {
        // Purchases are ignored while a dialog is animating.
        if (inAction) { return; }
        switch (name)
        {
            case "bajo":    IAPManager.Instance.BuyGalaxyBajo(); break;
            case "capo":    IAPManager.Instance.BuyGalaxyCapo(); break;
            case "doit":    IAPManager.Instance.BuyGalaxyDoit(); break;
            case "echo":    IAPManager.Instance.BuyGalaxyEcho(); break;
        }
    }

    // Кроутина Меню Открытие
    IEnumerator DialogOpenCoroutine(RectTransform rt, float duration)
    {
        inAction = true;
        float ratio = 0f;
        // Scale is zeroed before activation so the dialog never shows at full size for a frame.
        rt.localScale = Vector3.zero;

        rt.gameObject.SetActive(true);
        bgCg.gameObject.SetActive(true);

        // A dialog still open under this one is hidden, so closing this one leaves none on screen.
        if (openDialog != null && openDialog != rt) { openDialog.gameObject.SetActive(false); }
        openDialog = rt;

        while (ratio < 1f)
        {
            // Progress is time-based: at 60 fps and 0.66 s, each frame adds about 0.025, roughly
            // 40 frames.
            float d = 1f / duration;
            ratio += Time.deltaTime * d;
            float t = CharController.EaseOutBack(ratio);
            // Fade uses the raw ratio, and Mathf.Lerp clamps it, so alpha stays within 0..0.75.
            bgCg.alpha = Mathf.Lerp(0f, 0.75f, ratio);
            // LerpUnclamped keeps an eased value outside 0..1 instead of clamping the scale.
            rt.localScale = Vector3.LerpUnclamped(Vector3.zero, Vector3.one, t);
            yield return null;
        }
        // The last step can push ratio past 1, so end values are snapped here.
        bgCg.alpha = 0.75f;
        rt.localScale = Vector3.one;
        inAction = false;
    }

    // Кроутина Меню Закрытие
    IEnumerator DialogCloseCoroutine(RectTransform rt, float duration)
    {
        inAction = true;
        float ratio = 0f;

        while (ratio < 1f)
        {
            float d = 1f / duration;
            ratio += Time.deltaTime * d;
            float t = CharController.easeOutCubic(ratio);
            bgCg.alpha = Mathf.Lerp(0.75f, 0f, t);
            rt.localScale = Vector3.LerpUnclamped(Vector3.one, Vector3.zero, t);
            yield return null;
        }
        bgCg.alpha = 0f;
        rt.localScale = Vector3.zero;

        // Objects are hidden only after the shrink finishes, and openDialog clears last.
        bgCg.gameObject.SetActive(false);
        rt.gameObject.SetActive(false);

        openDialog = null;
        inAction = false;
    }
}
