using UnityEngine;

// The battle's interface sounds, by number: 0 tap, 1 move, 2 special, 3 target, 4 spare, 5 select,
// 6 fanfare, 7 defeat. Missing clips are loaded from "Sounds/Global<n>".
public class SoundMachine : MonoBehaviour
{
    public AudioClip[] sounds;
    public AudioSource source;
    public float volume = 1f;

    void Awake()
    {
        if (sounds == null || sounds.Length < 8)
        {
            sounds = new AudioClip[8];
        }
        for (int i = 0; i < sounds.Length; i++)
        {
            if (sounds[i] == null)
            {
                sounds[i] = Resources.Load<AudioClip>("Sounds/Global" + i);
            }
        }
        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
        }
    }

    public void Play(int which)
    {
        source.PlayOneShot(sounds[which], volume);
    }
}
