/*
 * Drives the play scene's visual feedback: a circle follows the pointer, grows while the mouse
 * button is held, shrinks after release, and takes the tint of a clicked block under it. The class
 * also places a ring on the first block, fades three guide messages in and out, and fires triggers
 * on the board's Animator. Update runs the circle each frame from input and from PlayManager's
 * hover state, while PlayLogic calls the ring and message methods. Each message and the color fade
 * keep their Coroutine in a field, so a new call stops the running one first.
 */
using UnityEngine;

using TMPro;

using System.Collections;

using System.Collections.Generic;

using DG.Tweening;

public class PlayEffectHandler : MonoBehaviour {

    public static PlayEffectHandler Instance;

    [SerializeField] GameObject blocks;

    public Transform effect;

    Transform circleObj;

    /// <summary>
    /// Set once the circle passes maxEffectScale; growing stays off until ReductCircle clears it.
    /// </summary>
    bool isOverMaxEffectScale;

    /// <summary>
    /// Set once the circle has shrunk to zero, so ReductCircle stops running on every frame the
    /// button is up.
    /// </summary>
    bool isLessMinEffectScale;

    float effectScale;

    /// <summary>
    /// Growth per frame uses alpha: with the defaults the scale rises in 0.2 steps and stops at the
    /// first step above 1.
    /// </summary>
    public float maxEffectScale = 1f;

    public float alpha = 0.2f;

    Coroutine ChangeColor;

    [SerializeField] Transform concCircle;

    Coroutine messageShowing;

    Coroutine messageShowing2;

    Coroutine messageShowing3;

    [SerializeField] TextMeshPro guideTxt;

    [SerializeField] TextMeshPro guideTxt2;

    [SerializeField] GameObject starhere;

    [SerializeField] Animator BoardAnim;

    void Awake() {

        // Every Awake overwrites Instance, so the last instance to wake is the one other code
        // reaches.
        Instance = GetComponent<PlayEffectHandler>();

    }

    void Start() {

        GetCircle();

    }

    void Update() {

        if (!isOverMaxEffectScale && Input.GetMouseButton(0)) {

            ExpandCircle();

        }

        if (!isLessMinEffectScale && !Input.GetMouseButton(0)) {

            ReductCircle();

        }

        // Position is only updated while the circle has some size.
        if (effectScale > 0)
            PasteCircleToCursor();

        // Runs on every frame the button is held over a block, so the color fade restarts each
        // frame toward that block's color.
        if (PlayManager.MouseIsOnBlock && Input.GetMouseButton(0))
            ChangeCircleColor(GetBlockColor(PlayManager.BlockIdxOnMouse));

    }

    #region circle animation

    void GetCircle() {

        for (int i = 0; i < effect.childCount; i++) {

            // When effect already has a child whose name contains "circle", no pooled circle is
            // taken and circleObj is not assigned here.
            if (effect.GetChild(i).gameObject.name.Contains("circle")) {

                return;

            }

        }

        Circle circle = BMPool.GetItem<Circle>("Circle", null);

        circleObj = circle.transform;

        circleObj.SetParent(effect);

    }

    void PasteCircleToCursor() {

        Vector3 mousePosition = GetMousePosition();

        circleObj.localPosition = mousePosition;

    }

    Vector3 GetMousePosition() {

        // Using the camera's negated z as depth projects the pointer onto the plane z = 0 for a
        // camera looking along the z axis.
        Vector3 mousePosition = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, -Camera.main.transform.position.z));

        // The fixed offset is applied as it stands, and the result is used as a local position
        // under effect.
        Vector3 adjustedMousePos = new Vector3(mousePosition.x + 50, mousePosition.y - 1, -10f);

        return adjustedMousePos;

    }

    void ExpandCircle() {

        isLessMinEffectScale = false;

        effectScale += alpha;

        if (effectScale > maxEffectScale){

            isOverMaxEffectScale = true;

        }

        circleObj.localScale = Vector3.one * effectScale;

    }

    void ReductCircle() {

        isOverMaxEffectScale = false;

        effectScale -= alpha;

        // Clamps at zero and raises the flag, so shrinking stops until the next press.
        if (effectScale < 0) {

            effectScale = 0f;
            isLessMinEffectScale = true;

        }

        circleObj.localScale = Vector3.one * effectScale;

    }

    #endregion

    #region concentric circle

    Color GetBlockColor(int blockIdx) {

        for (int i = 0; i < blocks.transform.childCount; i++) {

            BlockProperty tempBlockProperty = blocks.transform.GetChild(i).GetComponent<BlockProperty>();

            // Only a clicked block with the matching index gives a color from
            // PlayManager.colorSet; otherwise the grey default below is returned.
            if (tempBlockProperty.index == blockIdx && tempBlockProperty.isClicked) {

                return PlayManager.colorSet[tempBlockProperty.colorIdx];

            }

        }

        return new Color32(143, 143, 143, 57); // regular floor default color

    }

    public void ChangeCircleColor(Color color) {

        if (ChangeColor != null) {

            StopCoroutine(ChangeColor);

        }

        ChangeColor = StartCoroutine(CoChangeColor(circleObj.transform,color));

    }

    IEnumerator CoChangeColor(Transform block, Color color) {

        Color prevColor = block.GetComponent<tk2dSprite>().color;

        // The target keeps the block's hue but is fixed at 0.3 opacity.
        Color nextColor = new Color(color.r, color.g, color.b, 0.3f);

        float alpha = 0f;

        // Steps t by 0.1 per frame from the color captured at the start, so the fade takes about
        // ten frames. Color.Lerp clamps any overshoot.
        while (alpha < 1) {


            alpha += 0.1f;

            block.GetComponent<tk2dSprite>().color = Color.Lerp(prevColor, nextColor, alpha);

            yield return new WaitForEndOfFrame();

        }


    }

    public void StartWaving(){

        // The ring is reparented to the first child of blocks, centered on it at z -7, and tinted
        // with the first color of the set.
        concCircle.SetParent(blocks.transform.GetChild(0));

        concCircle.localPosition = new Vector3(0f, 0f,-7f);

        concCircle.GetChild(0).GetComponent<SpriteRenderer>().color = PlayManager.colorSet[0];

        concCircle.gameObject.SetActive(true);

    }

    public void StopWaving()
    {

        concCircle.gameObject.SetActive(false);

    }

    #endregion

    public void ShowMessage()
    {

        if (messageShowing != null)
        {

            StopCoroutine(messageShowing);

        }

        messageShowing = StartCoroutine(CoShowMessage());

    }

    public void ShowMessage2()
    {

        if (messageShowing2 != null)
        {

            StopCoroutine(messageShowing2);

        }

        messageShowing2 = StartCoroutine(CoShowMessage2());

    }

    public void ShowMessage3()
    {

        if (messageShowing3 != null)
        {

            StopCoroutine(messageShowing3);

        }

        messageShowing3 = StartCoroutine(CoShowMessage3());

    }

    IEnumerator CoShowMessage()
    {

        // The speech bubble is the first child of the text object.
        tk2dSlicedSprite txtbloon = guideTxt.transform.GetChild(0).GetComponent<tk2dSlicedSprite>();

        float alpha = 0f;

        while (alpha < 1)
        {


            alpha += 0.1f;
            if (alpha > 1) alpha = 1f;

            // Each step lerps from the current color, not the starting one, so the change is
            // fastest at first. Clamping alpha to 1 makes the last step land on the target.
            guideTxt.color = Color.Lerp(guideTxt.color, Color.white, alpha);

            txtbloon.color = Color.Lerp(txtbloon.color, new Color32(229,82,82,255), alpha);

            yield return new WaitForEndOfFrame();



        }

        // Once faded in, the message stays for at least one second, then until the mouse button is
        // pressed.
        yield return new WaitForSeconds(1);

        while (!Input.GetMouseButton(0))
        {
            yield return new WaitForEndOfFrame();
        }

        alpha = 0f;

        while (alpha < 1)
        {


            alpha += 0.1f;

            if (alpha > 1) alpha = 1f;

            guideTxt.color = Color.Lerp(guideTxt.color, new Color(1f, 1f, 1f,0), alpha);

            txtbloon.color = Color.Lerp(txtbloon.color, new Color(1f,1f,1f,0), alpha);

            yield return new WaitForEndOfFrame();

        }

        // The fully transparent colors are set outright after the fade-out.
        guideTxt.color = new Color(1f, 1f, 1f, 0f);

        txtbloon.color = new Color(1f, 1f, 1f, 0f);

    }

    IEnumerator CoShowMessage2()
    {

        // Same sequence as CoShowMessage, applied to guideTxt2 and its bubble.
        tk2dSlicedSprite txtbloon = guideTxt2.transform.GetChild(0).GetComponent<tk2dSlicedSprite>();

        float alpha = 0f;

        while (alpha < 1)
        {


            alpha += 0.1f;
            if (alpha > 1) alpha = 1f;

            guideTxt2.color = Color.Lerp(guideTxt2.color, Color.white, alpha);

            txtbloon.color = Color.Lerp(txtbloon.color, new Color32(229, 82, 82, 255), alpha);

            yield return new WaitForEndOfFrame();



        }

        yield return new WaitForSeconds(1);

        while (!Input.GetMouseButton(0))
        {
            yield return new WaitForEndOfFrame();
        }

        alpha = 0f;

        while (alpha < 1)
        {


            alpha += 0.1f;

            if (alpha > 1) alpha = 1f;

            guideTxt2.color = Color.Lerp(guideTxt2.color, new Color(1f, 1f, 1f, 0), alpha);

            txtbloon.color = Color.Lerp(txtbloon.color, new Color(1f, 1f, 1f, 0), alpha);

            yield return new WaitForEndOfFrame();

        }

        guideTxt2.color = new Color(1f, 1f, 1f, 0f);

        txtbloon.color = new Color(1f, 1f, 1f, 0f);

    }

    IEnumerator CoShowMessage3()
    {

        Vector3 startPos = GetStartPos();

        // The marker sits 1.33 units above the first block, at z -12.
        startPos.y += 1.33f;

        startPos.z = -12f;

        starhere.SetActive(true);

        FindInAllChildren(starhere, "txt").SetActive(true);

        Scene.FindInChildren(starhere, "bg").GetComponent<tk2dSprite>().color = new Color32(229,82,82,255);

        starhere.transform.localPosition = startPos;

        // Waits until PlayManager.userTrackLog has more than one entry.
        while (!DoValidStart())
        {

            yield return new WaitForEndOfFrame();

        }

        // The background fades to transparent through Effect.Instance, the text hides at once, and
        // the whole marker hides one second later.
        Effect.Instance.ChangeColor("starhere", Scene.FindInChildren(starhere, "bg"), new Color(1f, 1f, 1f, 0f), 0.2f);

        FindInAllChildren(starhere, "txt").SetActive(false);

        yield return new WaitForSeconds(1);

        starhere.SetActive(false);

    }

    Vector3 GetStartPos() {

        return blocks.transform.GetChild(0).localPosition;

    }

    bool DoValidStart() {

        return PlayManager.userTrackLog.Count > 1;

    }

    GameObject FindInAllChildren(GameObject go, string name) {

        // Passing true includes inactive objects, and the search also covers go itself. The first
        // match in GetComponentsInChildren order is returned, or null.
        foreach (Transform t in go.GetComponentsInChildren<Transform>(true)) {

            if (t.gameObject.name == name) {

                return t.gameObject;

            }

        }

        return null;

    }

    public void ExitBoard() {

        BoardAnim.SetTrigger("exit");

    }

    public void EnterBoard() {

        BoardAnim.SetTrigger("entrance");

    }


    public void ReadyBoard() {

        BoardAnim.SetTrigger("idle");

    }

}
