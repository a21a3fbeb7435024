/*
 * Represents one playing card: its suit, colour, value and face-down state, plus the textures and
 * animations that show them. Awake finds the child parts and subscribes to theme changes, and
 * Start applies the theme's card back and sets the initial rotation from faceDown. SetCardFace
 * assigns suit and value, derives the colour and reapplies every theme texture, as the
 * ThemeChanged event also does. Flipping up drives the Animator and raises the CardFlip event,
 * which USAudioManager answers with a sound.
 */
using UnityEngine;

public class USCard : MonoBehaviour
{

    public USFace face;
    public USColor color;
    public USValue value;
    public bool faceDown = true;

    /// <summary>
    /// The face-down rotation is a half turn about the Y axis from the face-up one.
    /// </summary>
    private Vector3 up = new Vector3(0, 0, 0);
    private Vector3 down = new Vector3(0, 180, 0);

    private Animator anim;

    private GameObject cardBack;
    private GameObject faceSmall;
    private GameObject symbol;

    void Awake() {

        // listen for changing the theme
        USEventManager.StartListening("ThemeChanged", OnThemeChanged);

        // These child names must exist under the card, since Find returns null for a missing child
        // and reading gameObject from it then throws.
        cardBack = transform.Find("CardBack").gameObject;
        faceSmall = transform.Find("FaceSmall").gameObject;
        symbol = transform.Find("Value").gameObject;

        anim = GetComponent<Animator>();

    }

    void Start()
    {

        USTheme theme = GameObject.Find("Theme").GetComponent<USTheme>();

        Texture cardBackTexture = theme.cardBack;
        Material cardBackMat = cardBack.GetComponent<Renderer>().material;
        cardBackMat.SetTexture("_MainTex", cardBackTexture);
        cardBackMat.SetTexture("_EmissionMap", cardBackTexture);

        if (faceDown)
        {
            transform.eulerAngles = down;
        }
        else
        {
            transform.eulerAngles = up;
        }

    }

    /// <summary>
    /// Acts only on a face-down card, so repeated calls neither restart the animation nor raise the
    /// flip sound again.
    /// </summary>
    public void FlipUp() {
        
        if (faceDown) {
            faceDown = false;
            anim.SetBool("flipUp", true);
            USEventManager.TriggerEvent("CardFlip");
        }

    }

    /// <summary>
    /// Unlike FlipUp, this runs unconditionally and raises no event, so turning a card back over
    /// makes no sound.
    /// </summary>
    public void FlipDown()
    {
        faceDown = true;
        anim.SetBool("flipUp", false);
    }

    public void DropFoundation()
    {
        // Layer -1 with normalized time 0 restarts the clip from its first frame even if it is
        // already playing.
        anim.Play("DropFoundation", -1, 0f);
    }

    public void Shake()
    {
        anim.Play("Shake", -1, 0f);
    }

    public void SetCardFace(USFace face, USValue value)
    {

        this.face = face;

        // set color
        color = ((face == USFace.Club) || (face == USFace.Spade)) ? USColor.Black : USColor.Red;

        // set value
        this.value = value;

        // set symbol color
        symbol.GetComponent<Renderer>().material.SetColor("_Color", (color == USColor.Black) ? Color.black : Color.red);

        // set theme materials
        SetMaterial();
    }

    private void OnThemeChanged()
    {
        SetMaterial();
    }

    private void SetMaterial()
    {

        USTheme theme = GameObject.Find("Theme").GetComponent<USTheme>();

        // get card face	
        Texture mainTexture;
        // A texture keyed by value wins over the suit one; TryGetValue leaves mainTexture null
        // when the value has no entry, which sends the lookup on to the suit dictionary.
        theme.materialsSpecial.TryGetValue(value, out mainTexture);
        if (mainTexture == null)
        {
            theme.materials.TryGetValue(face, out mainTexture);
        }

        // set card face material
        Material mainMaterial = GetComponent<Renderer>().material;
        mainMaterial.SetTexture("_MainTex", mainTexture);
        mainMaterial.SetTexture("_EmissionMap", mainTexture);

        // get symbol
        Texture valueTexture;
        // A value with no entry leaves the symbol texture null, so the symbol is drawn without a
        // texture.
        theme.materialsValues.TryGetValue(value, out valueTexture);

        // set symbol material
        Material symbolMaterial = symbol.GetComponent<Renderer>().material;
        symbolMaterial.SetTexture("_MainTex", valueTexture);
        symbolMaterial.SetTexture("_EmissionMap", valueTexture);

        // get card back
        Texture cardBackTexture = theme.cardBack;

        // set card back material
        Material cardBackMat = cardBack.GetComponent<Renderer>().material;
        cardBackMat.SetTexture("_MainTex", cardBackTexture);
        cardBackMat.SetTexture("_EmissionMap", cardBackTexture);

        // get small face
        Texture smallFaceTexture;
        theme.materialsFaces.TryGetValue(face, out smallFaceTexture);

        // set small face material
        Material smallFaceMaterial = faceSmall.GetComponent<Renderer>().material;
        smallFaceMaterial.SetTexture("_MainTex", smallFaceTexture);
        smallFaceMaterial.SetTexture("_EmissionMap", smallFaceTexture);
    }

}
