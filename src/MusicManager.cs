using UnityEngine;

public class MusicManager : MonoBehaviour {

    /// <summary>
    /// Must hold at least one clip: Start reads index 0.
    /// </summary>
    public AudioClip[] gameClips;                               // массив вшитых музык, их нужно добавить перед компиляцией!

    private AudioSource audioSource;

    void Awake () {
        audioSource = gameObject.GetComponent<AudioSource>();   // ссылка на компонент AudioSource этого объекта
    }

    void Start () {
        audioSource.clip = gameClips[0];    // Берём в работу звуковой кусочек нулевой
        audioSource.Play();                 // Запускаем!
    }

    private void Update() {
        // Any stop, not only a clip ending, starts a random track on that frame.
        if (!audioSource.isPlaying) {       // если в аудио остановлен, то
            PlayNext();                     // переходим к следующей песне
        }
    }

    // Следующая песня
    private void PlayNext()
    {
        // выбираем случайный звуковой кусочек
        audioSource.clip = gameClips[Random.Range(0, gameClips.Length)];
        // The integer Random.Range excludes its max, so any index may come, including the last
        // track again.
        audioSource.Play();                 // запускаем звук
    }

}
