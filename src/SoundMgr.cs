/*
 * Holds a single shared sound player with two AudioSources, one for UI sounds and one for effects,
 * each picking its clip by enum value used as an index into the matching clip array. Instance is
 * set in Start, and any later copy destroys its own GameObject.
 */
using UnityEngine;

public class SoundMgr : MonoBehaviour
{
    public static SoundMgr Instance;

    [Header("UI 오디오클립")]
    public AudioClip[] UI_audioclip;

    [Header("EFT 오디오클립")]
    public AudioClip[] EFT_audioclip;

    public AudioSource UI_Sound;
    public AudioSource Eft_Sound;

    private void Start()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
    }

    public enum eUI_SOUND
    {
        eUI_SOUND_BTN = 0,
        eUI_SOUND_MISS,
    };

    public void Play_UIsound(eUI_SOUND eSound = eUI_SOUND.eUI_SOUND_BTN)
    {
        // Clip order in UI_audioclip must follow eUI_SOUND; a new sound replaces whatever the
        // source was playing.
        UI_Sound.clip = UI_audioclip[(int)eSound];
        UI_Sound.mute = false;
        UI_Sound.loop = false;
        UI_Sound.Play();
    }

    public void Play_MoveSound()
    {
        // Index 1 is the same slot eUI_SOUND_MISS uses.
        UI_Sound.clip = UI_audioclip[1];
        UI_Sound.mute = false;
        UI_Sound.loop = false;
        UI_Sound.Play();
    }

    public enum eEFT_SOUND
    {
        eEFT_SOUND_HIT_C_1 = 0,
        eEFT_SOUND_HIT_C_2,
        eEFT_SOUND_BEEP,
        eEFT_SOUND_STANDBY,
        eEFT_SOUND_MISS,
        eEFT_SOUND_MissA1,
        eEFT_SOUND_Hit_A_2,
        eEFT_SOUND_Hit_SAND,
    };

    public void Play_Eftsound(eEFT_SOUND eSound)
    {
        Eft_Sound.clip = EFT_audioclip[(int)eSound];
        Eft_Sound.mute = false;
        Eft_Sound.loop = false;
        Eft_Sound.Play();
    }
}
