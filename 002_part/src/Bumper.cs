/*
 * Gives each bumper a random pair of colours and, when a Moonster hits it, flashes it, plays a
 * random bump sound and speeds the Moonster along its current direction. Start looks up three
 * named children and hooks the highlight animator's completion, which puts the resting colours
 * back. The colors field chosen in Start is shared by the collision and completion handlers, so
 * both rely on Start having run first.
 */
using UnityEngine;

[System.Serializable]
public class Bumper : MonoBehaviour
{
    public AudioClip[] bumpSound;

    public float boostIntensity;
    private tk2dSpriteAnimator anim;

    private string hitAnimation = "bumper_lit";

    private tk2dBaseSprite baseSprite;
    private tk2dBaseSprite highLightSprite;
    private tk2dBaseSprite starSprite;
    private Color32[] colors;                /// 0 = lightest 1= darkest



    public virtual void Awake()
    {
    }

    // Use this for initialization
    public virtual void Start()
    {
        baseSprite = (tk2dBaseSprite) GetComponent(typeof (tk2dBaseSprite));
        highLightSprite = (tk2dBaseSprite) transform.Find("BumperBaseHighlight").GetComponent(typeof (tk2dBaseSprite));
        starSprite = (tk2dBaseSprite) transform.Find("BumperStar").GetComponent(typeof (tk2dBaseSprite));

        anim = (tk2dSpriteAnimator) transform.Find("BumperHighlight").GetComponent(typeof (tk2dSpriteAnimator));
        // Plain assignment replaces any handler already set on the animator rather than adding to
        // it.
        anim.AnimationCompleted = onAnimationComplete;
        color();
    }

    // Update is called once per frame
    public virtual void Update()
    {
    }

    public virtual void color()
    {
        // Resting look: the base takes entry 1 and the highlight takes entry 0.
        colors = getRandomColors();
        baseSprite.color = colors[1];
        highLightSprite.color = colors[0];
    }


    public virtual Color32[] getRandomColors()
    {
        // Seven fixed pairs; one is picked with equal chance, and each call returns a new array.
        Color32[] colors = new Color32[2];
        // The int overload excludes the maximum, so colorIndex is 0..6 and every case below is reachable.
        int colorIndex = Random.Range(0, 7);

        colorIndex = colorIndex % 7;

        switch (colorIndex)
        {
            case 1: 
                colors[0] = new Color32(255, 202, 0, 255);
                colors[1] = new Color32(245, 175, 1, 255);
                break;

            case 2:
                colors[0] = new Color32(0, 191, 255, 255);
                colors[1] = new Color32(0, 111, 145, 255);
                break;

            case 3:
                colors[0] = new Color32(255, 55, 59, 255);
                colors[1] = new Color32(213, 25, 39, 255);
                break;

            case 4:
                colors[0] = new Color32(177, 77, 173, 255);
                colors[1] = new Color32(118, 44, 169, 255);
                break;

            case 5:
                colors[0] = new Color32(255, 154, 0, 255);
                colors[1] = new Color32(251, 117, 6, 255);
                break;

            case 6:
                colors[0] = new Color32(163, 217, 0, 255);
                colors[1] = new Color32(121, 162, 9, 255);
                break;

            case 0:
                colors[0] = new Color32(255, 55, 135, 255);
                colors[1] = new Color32(221, 0, 116, 255);
                break;
        }

        return colors;
    }


    public virtual void OnCollisionEnter(Collision collision)
    {
        var moonster = (Moonster) collision.collider.GetComponent(typeof (Moonster));

        // Hits from anything without a Moonster leave the bumper, its sound and the other body
        // unchanged.
        if (!moonster)
        {
            return;
        }


        anim.Play();
        baseSprite.color = colors[0];
        highLightSprite.color = Color.white;
        starSprite.color = colors[0];

        // bumpSound must hold at least one clip, because with none Random.Range(0, 0) yields 0 and
        // indexing the empty array fails.
        AudioSource.PlayClipAtPoint(bumpSound[Random.Range(0, bumpSound.Length)], Camera.mainCamera.transform.position);

        if (collision.collider.rigidbody)
        {
            // Only bodies below the hit Moonster's maximumVelocity are sped up, and the added
            // speed is not capped. A velocity of (3, 4, 0) has speed 5, and with boostIntensity 2
            // it becomes (4.2, 5.6, 0), speed 7, even if the maximum is 6.
            if (!(collision.collider.rigidbody.velocity.magnitude >= moonster.maximumVelocity))
            {
                collision.collider.rigidbody.velocity = collision.collider.rigidbody.velocity +
                                                        collision.collider.rigidbody.velocity.normalized*boostIntensity;
            }
        }
    }

    public virtual void onAnimationComplete(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
    {
        // Restores the colours that color() set, and the star goes back to white.
        baseSprite.color = colors[1];
        highLightSprite.color = colors[0];
        starSprite.color = Color.white;
    }

    public virtual void Main()
    {
    }
}
