// Stand-in for SimHub's game data (GameReaderCommon): what the host hands plugins on each update.
namespace GameReaderCommon
{
    public class GameData
    {
        public string? GameName { get; set; }
        public bool GameRunning { get; set; }
        public bool GameInMenu { get; set; }
        public bool GamePaused { get; set; }
        public StatusDataBase? NewData { get; set; }
        public StatusDataBase? OldData { get; set; }
    }

    /// <summary>
    /// Only three fields of the host's much larger status data are kept here.
    /// </summary>
    public class StatusDataBase
    {
        public string? CarModel { get; set; }
        public int IsInPit { get; set; }
        public int IsInPitLane { get; set; }
    }
}

namespace GameReaderCommon.Enums
{
    public enum GAME_STATUS
    {
        NotRunning,
        Running,
        Paused,
        InMenu
    }
}
