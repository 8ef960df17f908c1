/*
 * Plays music and effects in response to GameplayMCState hooks, and keeps a global sound on/off
 * setting in PlayerPrefs that drives AudioWrapper's shared volumes. Start subscribes to the hooks
 * and gives every Button present at that moment a click sound. Update starts the footstep loop or
 * fades it out from the character's contact state.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameplaySound : MonoBehaviour
{
    public GameplayMCState state;
    public AudioWrapper bmg;
    public AudioWrapper sfx_crash;
    public AudioWrapper sfx_footstep;
    public AudioWrapper sfx_jumping;
    public AudioWrapper sfx_landing;
    public AudioWrapper sfx_perfect;
    public AudioWrapper sfx_button;

    const string SOUND_PLAYERPREF = "SOUND";
    /// <summary>
    /// Stored as an int that defaults to 1, which means on, when missing. The setter saves the
    /// value and applies the volume immediately.
    /// </summary>
    public static bool Enabled
    {
        get
        {
            return PlayerPrefs.GetInt(SOUND_PLAYERPREF, 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(SOUND_PLAYERPREF, value ? 1 : 0);
            AudioWrapper.MUSIC_VOLUME = AudioWrapper.SFX_VOLUME = value ? 1 : 0;
        }
    }

    void Awake()
    {
        AudioWrapper.MUSIC_VOLUME = AudioWrapper.SFX_VOLUME = GameplaySound.Enabled ? 1 : 0;
    }

    void Start()
    {
        this.state.hook_mc_start_moving += this.BeginBMG;
        this.state.hook_gameover += this.Gameover;
        this.state.hook_mc_landed += this.sfx_landing.Play;
        this.state.hook_perfect_combo_incremented += this.sfx_perfect.Play;

        // Only buttons that exist when Start runs get the click sound.
        foreach (var button in FindObjectsOfType<Button>())
        {
            button.onClick.AddListener(this.sfx_button.Replay);
        }
    }

    void BeginBMG()
    {
        this.bmg.Stop();
        this.bmg.PlayRepeat();
        this.bmg.FadeVolume(0f, 1f, 0.6f);
    }

    void Gameover()
    {
        this.bmg.Stop();
        this.sfx_crash.Play();
    }

    void Update()
    {
        this.CheckFootstepSFX();
    }

    /// <summary>
    /// Uses its own 0.1 s threshold on time since last contact rather than IsAirbourne. While
    /// grounded and moving, PlayRepeat is called every frame.
    /// </summary>
    void CheckFootstepSFX()
    {
        bool is_airborne = this.state.time_since_last_contact > 0.1f;
        if (this.state.Idle || is_airborne || this.state.isGameover)
        {
            this.sfx_footstep.FadeToStop(0.2f);
            return;
        }
        this.sfx_footstep.PlayRepeat();
    }
}
