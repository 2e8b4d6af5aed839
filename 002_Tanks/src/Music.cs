/*
 * Music lists (Music) and sound effects (Sound). A sound's name is its key in the sound list that
 * SoundManager reads; numbered variants are the name followed by a digit.
 */
public enum Music
{
    Menu,
    Rtm
}

public enum Sound
{
    Death,
    LevelUp,
    Victory,
    art,
    base_explosion,
    bombardier,
    capt,
    earth,
    explore,
    explosion,
    fast_repair,
    fence_metal,
    fence_wood,
    fuel,
    hit,
    powerup,
    reload,
    shield,
    shot_small,
    shot_medium,
    shot_big,
    shot_giant,
    tank_explosion,
    tank_idle,
    tank_ricochet,
    tank_run,
    tree_fall,
    truck_idle,
    truck_run
}
