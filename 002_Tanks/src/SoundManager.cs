/*
 * Keeps one persistent audio manager with a one-shot effects source and a looping-by-code music
 * source, both created as children in Awake. PrepareSounds parses two text assets: sound names
 * into a static name-to-clip-path map, and music lines into the menu and rtm track lists. Effects
 * are resolved by building a key from a Sound value, often with a random suffix, then loading the
 * clip through DLCManager. Music plays from a clip list held on the instance, and Update starts
 * the next track whenever the current one ends while music is marked playing. Volume and enable
 * settings are saved to PlayerPrefs by the static properties and read back in Start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Tanks;
using UnityEngine;


[RequireComponent(typeof(AudioListener), typeof(AudioSource))]
public class SoundManager : MonoBehaviour
{
  
  public List<AudioClip> loginMusic = new List<AudioClip>();
  public List<string> menuMusic = new List<string>();
  public List<string> rtmMusic = new List<string>();
  
  private List<AudioClip> musicClips = new List<AudioClip>();
  private int currentMusicIndex = -1;
  
  public TextAsset soundList;
  
  public TextAsset musicList;
  
  private static Dictionary<Music, List<string>> musicMap = new Dictionary<Music, List<string>>();
  
  private static SoundManager _instance;
  
  private static bool mapsInitialized;
  public static bool isReady = false;
  
  public static event Action onChanged;
  
  /// <summary>
  /// Returns the existing manager, or creates a "_SoundManager" object kept across scene loads.
  /// AddComponent runs Awake on the new object.
  /// </summary>
  public static SoundManager instance
  {
    get
    {
      if (_instance == null)
      {
        _instance = FindObjectOfType(typeof (SoundManager)) as SoundManager;
        if (_instance == null)
        {
          GameObject manager = new GameObject("_SoundManager");
          DontDestroyOnLoad(manager);
          _instance = manager.AddComponent<SoundManager>();
        }
      }
      return _instance;
    }
  }
  
  private AudioSource sfxSource;

  //Background music source
  private AudioSource bgmSource;
  
  private bool shuffle;

  private static bool musicPlaying;
  
  /// <summary>
  /// The first manager keeps itself across scenes. A second one destroys its own object and returns
  /// before creating any sources.
  /// </summary>
  void Awake()
  {
    if (_instance == null)
    {
      _instance = this;
      DontDestroyOnLoad(gameObject);
    }
    else if (_instance.gameObject != gameObject)
    {
      Destroy(gameObject);
      return;
    }
    
    GameObject mSource = new GameObject("bgm");
    mSource.transform.parent = transform;
    
    bgmSource = mSource.AddComponent<AudioSource>();
    // The music source ignores the listener's global volume, so only MusicVolume scales music.
    bgmSource.ignoreListenerVolume = true;
    bgmSource.playOnAwake = false;
    
    GameObject sfx = new GameObject("sfx");
    sfx.transform.parent = transform;
    sfxSource = sfx.AddComponent<AudioSource>();
    
    if (gameObject.GetComponent<AudioListener>() == null)
    {
      gameObject.AddComponent<AudioListener>();
    }

    InitSoundMap();
  }

  /// <summary>
  /// Returns false without parsing if either list asset is missing. Otherwise it fills both maps
  /// and sets isReady, which Update waits for.
  /// </summary>
  public bool PrepareSounds()
  {
    if (soundList == null || musicList == null)
    {
      return false;
    }
    
    string[] anArray = soundList.text.Split('\n');
    
    foreach (string line in anArray)
    {
      // Lines of two characters or fewer, such as blank lines, are skipped.
      if (line.Length > 2)
      {
        string[] splitLine = line.Split('=');
        int splitterIndex = splitLine[1].LastIndexOf(".");
        // The extension is cut at the last dot, so "hit1=hit1.wav" maps "hit1" to "hit1". If there
        // is no dot, or the dot is at index 0, the value is kept whole. A repeated key overwrites
        // the earlier entry.
        string clipName = splitterIndex <= 0 ? splitLine[1] : splitLine[1].Substring(0, splitterIndex);
        soundMapEffects[splitLine[0]] = clipName;
      }
    }
    
    string[] bnArray = musicList.text.Split('\n');
    
    foreach (string line in bnArray)
    {
      if (line.Length > 2)
      {
        string[] splitLine = line.Split('=');
        
        // The last five characters of the value are dropped, so "intro.ogg" plus one trailing
        // character becomes "intro". Types other than "rtm" and "menu" are ignored.
        string clipName = splitLine[1].Remove(splitLine[1].Length - 5);
        string type = splitLine[0];
        switch (type)
        {
          case "rtm":
            rtmMusic.Add(clipName);
            break;
          case "menu":
            menuMusic.Add(clipName);
            break;
        }
      }
    }
    
    musicMap[Music.Menu] = menuMusic;
    musicMap[Music.Rtm] = rtmMusic;
    
    mapsInitialized = true;
    
    isReady = true;
    return true;
  }

  private void InitSoundMap()
  {
    if (mapsInitialized)
    {
      return;
    }
  }

  /// <summary>
  /// Defaults are enabled and full volume, using the same keys the static setters write.
  /// </summary>
  void Start()
  {
    //read saved settings
    sfxSource.enabled = PlayerPrefs.GetInt("SoundsEnabled", 1) == 1;
    sfxSource.volume = PlayerPrefs.GetFloat("SoundVolume", 1f);
    
    bgmSource.enabled = PlayerPrefs.GetInt("MusicEnabled", 1) == 1;
    bgmSource.volume = PlayerPrefs.GetFloat("MusicVolume", 1f);
  }
  
  void Update()
  {
    if (!isReady || !bgmSource.enabled)
    {
      return;
    }
    
    // StopMusic clears musicPlaying, so a stopped track is not restarted here. Only a track that
    // ended by itself is advanced.
    if (musicPlaying && !bgmSource.isPlaying)
    {
      PlayNextMusic();
    }
    
    //test
    if (Tanks.Heap.isDev)
    {
      if (Input.GetKeyUp(KeyCode.Q))
      {
        PlayNextMusic();
      }
    }
  }

  private static void Changed()
  {
    if (onChanged != null)
    {
      onChanged();
    }
  }
  
  public static void PlaySound(Sound sound)
  {
    if (!SoundsEnabled)
    {
      return;
    }
    // A missing key passes null to DLCManager.GetData.
    string lookUp = soundMapEffects.ContainsKey(sound.ToString()) ? soundMapEffects[sound.ToString()] : null;
    AudioClip clip = DLCManager.GetData<AudioClip>(lookUp);
    
    PlayClip(clip);
  }
  
  public static void PlayClip(AudioClip clip)
  {
    if (!clip)
    {
      return;
    }
    // While the effects source still holds a clip named "new_level", every other effect is
    // refused. StartMenuMusic clears that clip.
    if (instance.sfxSource.clip && instance.sfxSource.clip.name == "new_level")
    {
      return;
    }
    // The clip is stored on the source so the "new_level" check above can see what was played
    // last.
    instance.sfxSource.clip = clip;
    instance.sfxSource.PlayOneShot(clip);
  }

  public static void PlayLoginMusic()
  {
    PlayMusic(instance.loginMusic);
  }

  /// <summary>
  /// If the map has no entry for this music, PrepareSounds is called to fill it before the lookup.
  /// Each path is then loaded into a clip list.
  /// </summary>
  public static void PlayList(Music music)
  {
    List<AudioClip> clips = new List<AudioClip>();
    List<string> musicList= new List<string>();

    if (!musicMap.TryGetValue(music, out musicList))
    {
      SoundManager._instance.PrepareSounds();
    }
    foreach (var path in musicMap[music])
    {
      AudioClip clip = DLCManager.GetData<AudioClip>(path);
      clips.Add(clip);
    }
    
    PlayMusic(clips);
  }

  public static void PlayRandom(Music music)
  {
    var trackNames = musicMap[music];
    List<AudioClip> clips = new List<AudioClip>();
    // The integer Range excludes the upper bound, so one index from 0 to Count-1 is chosen. The
    // result is played as a one-track list.
    int index = UnityEngine.Random.Range(0, trackNames.Count);
    clips.Add(DLCManager.GetData<AudioClip>(trackNames[index]));
    PlayMusic(clips);
    instance.musicClips = clips;
  }
  
  public static void PlayMusic(List<AudioClip> clips)
  {
    StopMusic();
    instance.musicClips = clips;
    // Starting at -1 lets PlayNextMusic's increment begin at track 0.
    instance.currentMusicIndex = -1;
    instance.PlayNextMusic();
  }

  /// <summary>
  /// With shuffle on, a random track is picked and may repeat. Otherwise the index wraps, so with 3
  /// clips, index 2 moves to 3 and resets to 0. An empty or null list plays a null clip but still
  /// marks music as playing.
  /// </summary>
  private void PlayNextMusic()
  {
    AudioClip clip = null;
    
    if (musicClips != null && musicClips.Count > 0)
    {
      if (Shuffle)
      {
        //get a random one
        clip = musicClips[UnityEngine.Random.Range(0, musicClips.Count)];
      } else {
        currentMusicIndex++;
        if (currentMusicIndex >= musicClips.Count)
        {
          currentMusicIndex = 0;
        }
        
        clip = musicClips[currentMusicIndex];
        
      }
    }
    
    bgmSource.clip = clip;
    bgmSource.Play();
    
    musicPlaying = true;
  }
  
  public static void StopMusic()
  {
    instance.bgmSource.Stop();
    musicPlaying = false;
  }
  
  #region static members

  public static float MusicVolume {
    get { return instance.bgmSource.volume; }
    set { 
      instance.bgmSource.volume = value;
      PlayerPrefs.SetFloat("MusicVolume", value);
      Changed();
    }
  }
  
  public static float SoundVolume {
    get { return instance.sfxSource.volume; }
    set
    {
      instance.sfxSource.volume = value;
      PlayerPrefs.SetFloat("SoundVolume", value);
      Changed();
    }
  }
  
  /// <summary>
  /// Reads true if either channel is on. Setting it switches both channels, each saving its own
  /// preference.
  /// </summary>
  public static bool Enabled {
    get { return SoundsEnabled || MusicEnabled; }
    set { SoundsEnabled = MusicEnabled = value; }
  }
  
  public static bool SoundsEnabled {
    get { return instance.sfxSource.enabled; }
    set { 
      instance.sfxSource.enabled = value;
      PlayerPrefs.SetInt("SoundsEnabled", value? 1 : 0);
      Changed();
    }
  }
  
  public static bool MusicEnabled {
    get { return instance.bgmSource.enabled; }
    set
    {
      instance.bgmSource.enabled = value;
      PlayerPrefs.SetInt("MusicEnabled", value? 1 : 0);
      Changed();
    }
  }
  
  /// <summary>
  /// Unlike the other settings, shuffle is not saved to PlayerPrefs.
  /// </summary>
  public static bool Shuffle {
    get { return instance.shuffle; }
    set { instance.shuffle = value; }
  }
  #endregion
  
  /// <summary>
  /// The map is static and shared by all lookups. It stays empty until PrepareSounds runs.
  /// </summary>
  private static Dictionary<string, string> soundMapEffects = new Dictionary<string, string>();

  public void PlaySoundEffect(string sound)
  {
    string lookUp = soundMapEffects.ContainsKey(sound) ? soundMapEffects[sound] : null;
    AudioClip clip = DLCManager.GetData<AudioClip>(lookUp);
    PlayClip(clip);
  }

  public static AudioClip GetSoundEffect(string sound)
  {
    string lookUp = soundMapEffects.ContainsKey(sound) ? soundMapEffects[sound] : null;
    AudioClip clip = DLCManager.GetData<AudioClip>(lookUp);
    return clip;
  }

  public static AudioClip GetShootEffect (UnitTower tower)
  {
    AudioClip result;
    
    // The integer Range(1, 4) yields 1 to 3, so a Medium tank might look up "shot_medium2". Car
    // and Light use small shots, Heavy uses big, and every other type uses giant.
    var randomNumber = UnityEngine.Random.Range(1, 4).ToString();
    
    switch (tower.tankType)
    {
      case TankType.Car:
        result = GetSoundEffect(Sound.shot_small + randomNumber);
        break;
      case TankType.Light:
        result = GetSoundEffect(Sound.shot_small + randomNumber);
        break;
      case TankType.Medium:
        result = GetSoundEffect(Sound.shot_medium + randomNumber);
        break;
      case TankType.Heavy:
        result = GetSoundEffect(Sound.shot_big + randomNumber);
        break;
      case TankType.Artillery:
        result = GetSoundEffect(Sound.shot_giant + randomNumber);
        break;
      case TankType.AntiTank:
        result = GetSoundEffect(Sound.shot_giant + randomNumber);
        break;
      default:
        result = GetSoundEffect(Sound.shot_giant + randomNumber);
        break;
    }

    return result;
  }

  /// <summary>
  /// The caller supplies the suffix, so it can reuse the same variant. Sizes other than Heavy and
  /// Medium fall back to small.
  /// </summary>
  public static AudioClip GetTankShootEffectBySize(TankSize size, string rnd)
  {
    AudioClip result;
    
    switch (size)
    {
      case TankSize.Heavy:
        result = GetSoundEffect(Sound.shot_big + rnd);
        break;
      case TankSize.Medium:
        result = GetSoundEffect(Sound.shot_medium + rnd);
        break;
      default:
        result = GetSoundEffect(Sound.shot_small + rnd);
        break;
    }
        
    return result;
  }

  public AudioClip GetHitEffect()
  {
    return GetSoundEffect(Sound.hit + UnityEngine.Random.Range(1, 4).ToString());
  }

  public AudioClip GetRicochetEffect()
  {
    return GetSoundEffect(Sound.tank_ricochet + "1");
  }
  
  public AudioClip GetExplosionEffect()
  {
    return GetSoundEffect(Sound.explosion + UnityEngine.Random.Range(1, 4).ToString());
  }

  public AudioClip GetTankExplosionEffect()
  {
    return GetSoundEffect(Sound.tank_explosion + UnityEngine.Random.Range(1, 4).ToString());
  }

  public AudioClip GetTreeFallEffect()
  {
    return GetSoundEffect(Sound.tree_fall.ToString());
  }

  public AudioClip GetFenceWoodEffect()
  {
    return GetSoundEffect(Sound.fence_wood.ToString());
  }

  public AudioClip GetFenceMetalEffect()
  {
    return GetSoundEffect(Sound.fence_metal.ToString());
  }
  
  public AudioClip GetEarthEffect()
  {
    return GetSoundEffect(Sound.earth.ToString());
  }
  
  public AudioClip GetTankIdleEffect()
  {
    return GetSoundEffect(Sound.tank_idle.ToString());
  }

  public AudioClip GetTankRunEffect()
  {
    return GetSoundEffect(Sound.tank_run.ToString());
  }
  
  public AudioClip GetTruckIdleEffect()
  {
    return GetSoundEffect(Sound.truck_idle.ToString());
  }

  public AudioClip GetTruckRunEffect()
  {
    return GetSoundEffect(Sound.truck_run.ToString());
  }

  public AudioClip GetBaseExplosionEffect()
  {
    return GetSoundEffect(Sound.base_explosion.ToString());
  }

  public AudioClip GetAirStrikeEffect()
  {
    // Adding string.Empty turns the enum into its name, the same as ToString.
    return GetSoundEffect(Sound.bombardier + string.Empty);
  }

  public AudioClip GetArtilleryEffect()
  {
    return GetSoundEffect(Sound.art + string.Empty);
  }

  public AudioClip GetExploreEffect()
  {
    return GetSoundEffect(Sound.explore + string.Empty);
  }

  public AudioClip GetCaptureControlPointEffect()
  {
    return GetSoundEffect(Sound.capt + string.Empty);
  }

  public AudioClip GetPowerUpEffect(Tanks.PowerUpBuffCategory category)
  {
    // Categories not listed keep the generic powerup sound. Airstrike reuses the artillery sound.
    Sound effect = Sound.powerup;
    switch (category)
    {
      case PowerUpBuffCategory.Repair:
        effect = Sound.fast_repair;
        break;
      case PowerUpBuffCategory.Fuel:
        effect = Sound.fuel;
        break;
      case PowerUpBuffCategory.Reload:
        effect = Sound.reload;
        break;
      case PowerUpBuffCategory.Shield:
        effect = Sound.shield;
        break;
      case PowerUpBuffCategory.Airstrike:
        effect = Sound.art;
        break;
    }
    
    return GetSoundEffect(effect + string.Empty);
  }
  
  public AudioClip GetAirPlaneFlyEffect()
  {
    return GetTankRunEffect();
  }
  
  /// <summary>
  /// Stops the music, plays the level-up sound, and starts the menu playlist four seconds later.
  /// </summary>
  public void ProcessMusic()
  {
    StopMusic();
    PlaySound(Sound.LevelUp);
    StartCoroutine(StartMenuMusic(4f));
  }

  IEnumerator StartMenuMusic(float delay)
  {
    //waiting for delay
    yield return new WaitForSeconds(delay);

    // Clearing the stored clip lifts PlayClip's "new_level" block before menu music begins.
    instance.sfxSource.clip = null;

    PlayList(Music.Menu);
  }
}
