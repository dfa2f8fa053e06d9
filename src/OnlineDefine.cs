/*
 * Holds the constants, enums and message data types for the online shooting match, plus
 * PlayerPrefs helpers for the local player's name and device id. Each nested data class has a
 * static FromDictionary that turns one already-parsed message into a typed object. Nested arrays
 * are expected as List<object> and nested objects as Dictionary<string, object>. Container types
 * such as RoomData, RoundEndData, GameOverData and RejoinGameData call the element types'
 * FromDictionary for each nested entry. A missing key leaves its field at its default and entries
 * of the wrong shape are skipped. Numbers and flags go through System.Convert, and player-keyed
 * maps are rekeyed from string to int ids.
 */
using UnityEngine;
using System.Collections.Generic;

public static class OnlineDefine
{
    //游戏常量 - 线上比赛以2局满分对决决胜
    public const int TOTAL_ROUNDS = 2;
    public const int SHOTS_PER_ROUND = 5;  // 每轮5枪
    /// <summary>
    /// The payload classes below carry their own totalRounds, shotsPerRound and roundTime values,
    /// and FromDictionary reads them without comparing them to these constants, so the two sets can
    /// disagree without any error.
    /// </summary>
    public const float ROUND_TIME = 60f;  // 60秒
    public const float ROUND_BREAK_TIME = 5f;  // 轮次间休息5秒
    /// <summary>
    /// Evaluated at compile time as 2 × 5 = 10, so editing TOTAL_ROUNDS or SHOTS_PER_ROUND changes
    /// it too. It matches the 1 to 10 range noted on ShotData.shotNumber only while both factors
    /// keep their current values.
    /// </summary>
    public const int TOTAL_SHOTS = TOTAL_ROUNDS * SHOTS_PER_ROUND;  // 10枪

    // 子弹靶位中心点
    public const float TARGET_CENTER_X = 0.5f;
    /// <summary>
    /// X and Y use the same center value, so the center point is symmetric on both axes. The two
    /// radii below are measured from this point in the same units.
    /// </summary>
    public const float TARGET_CENTER_Y = 0.5f;
    
    // 子弹靶位分界值
    public const float INNER_10_RADIUS = 0.025f;
    /// <summary>
    /// RING_WIDTH is exactly twice INNER_10_RADIUS (0.05 against 0.025), so changing one without
    /// the other changes that ratio.
    /// </summary>
    public const float RING_WIDTH = 0.05f;

    // 获取距离名称
    public static string GetRangeName(int range)
    {
        // Maps a range index to a label: 0 gives 10M, 1 gives 8M, 2 gives 5M and 3 gives 3M. Any
        // other value, such as -1 or 4, falls to the default branch and also returns 10M, so the
        // result cannot tell a bad index apart from index 0.
        switch (range)
        {
            case 0: return "10M";
            case 1: return "8M";
            case 2: return "5M";
            case 3: return "3M";
            default: return "10M";
        }
    }

    // 缓存再生服后缀
    private static string _cloneSuffix;

    /// 获取ParrelSync再生服后缀
    private static string GetCloneSuffix()
    {
        // A null field means the suffix has not been computed yet. Once it holds any non-null
        // string, every later call returns that cached string at once and skips the assignment
        // below.
        if (_cloneSuffix != null)
            return _cloneSuffix;

        // Whatever is assigned here becomes the value for the rest of the process, because the
        // null check above short-circuits from then on. GetPrefsKey and IsParrelSyncClone both
        // depend on it.
        _cloneSuffix = "";

        return _cloneSuffix;
    }

    /// 根据再生服后缀生成PlayerPrefs key
    private static string GetPrefsKey(string baseKey)
    {
        // The result is the base key followed directly by the cached suffix, with no separator.
        // Runs whose suffixes differ therefore read and write different PlayerPrefs entries for
        // the same base key.
        return baseKey + GetCloneSuffix();
    }

    /// 获取设备唯一ID
    public static string GetDeviceId()
    {
        // Returns the static field exactly as it stands on each call; nothing here caches, trims
        // or checks it.
        return MHSerialInterface.strMachineID;
    }
    
    /// <summary>
    /// The name SavePlayerName stored; the launcher's user id before any was stored.
    /// </summary>
    public static string GetSavedPlayerName()
    {
        // The lookup key goes through GetPrefsKey, so a name saved under one suffix is not seen
        // under another. The default argument is evaluated on every call, so it reflects
        // MHSerialInterface.userID at the moment of the call.
        return PlayerPrefs.GetString(GetPrefsKey("PlayerName"), MHSerialInterface.userID);
    }

    /// <summary>保存玩家名字到PlayerPrefs（再生服自动隔离）</summary>
    public static void SavePlayerName(string name)
    {
        // Writes under the same suffixed key that GetSavedPlayerName reads, so a later read in the
        // same run returns this name. A null or empty name is stored as given.
        PlayerPrefs.SetString(GetPrefsKey("PlayerName"), name);
        // PlayerPrefs.Save flushes pending preference changes to disk immediately. Without it, the
        // name would only be persisted when Unity saves on a normal quit.
        PlayerPrefs.Save();
    }

    /// 是否为ParrelSync再生服
    public static bool IsParrelSyncClone()
    {
        // GetCloneSuffix never returns null after its first call, so this is purely a non-empty
        // test on the cached suffix.
        return !string.IsNullOrEmpty(GetCloneSuffix());
    }

    #region 连接状态

    /// <summary>
    /// Values are numbered from 0 in declaration order, so Reconnecting is 3. GameState below
    /// repeats the names Disconnected and Connecting, but the two enums are separate types and do
    /// not convert into each other by name.
    /// </summary>
    public enum ConnectionState
    {
        Disconnected,   // 未连接
        Connecting,     // 正在连接
        Connected,      // 已连接
        Reconnecting    // 正在重连
    }
    #endregion
    #region 游戏状态机

    /// <summary>
    /// Members are numbered 0 to 7 in declaration order, for example Playing is 5 and GameResult is
    /// 7. Inserting or reordering members shifts those numbers for any code that stores or compares
    /// them as integers.
    /// </summary>
    public enum GameState
    {
        Disconnected,   // 未连接
        Connecting,     // 正在连接
        Lobby,          // 大厅
        InRoom,         // 在房间中
        Preparing,      // 准备倒计时
        Playing,        // 游戏中
        RoundBreak,     // 轮次间休息
        GameResult      // 结算
    }
    #endregion

    #region 玩家数据

    /// <summary>
    /// The Serializable attribute lets Unity's serializer handle the public fields. FromDictionary
    /// is the path that builds a profile from a parsed server dictionary.
    /// </summary>
    [System.Serializable]
    public class PlayerProfile
    {
        public int id;
        public string name;
        public int points;
        public int wins;
        public int losses;
        public int totalGames;
        public int winRate;
        public float totalScore;
        public float highestScore;

        /// <summary>
        /// Starts from a default profile and fills in only the keys that are present. A missing key
        /// leaves 0, null or 0f. Convert accepts int, long, double or numeric-string values. A
        /// present key holding null becomes 0, and a non-numeric string throws FormatException,
        /// which aborts the whole parse.
        /// </summary>
        public static PlayerProfile FromDictionary(Dictionary<string, object> dict)
        {
            PlayerProfile profile = new PlayerProfile();
            if (dict.TryGetValue("id", out object id)) profile.id = System.Convert.ToInt32(id);
            // ToString is called directly on the value, so a name key that is present with a null
            // value throws NullReferenceException rather than leaving name null.
            if (dict.TryGetValue("name", out object name)) profile.name = name.ToString();
            if (dict.TryGetValue("points", out object points)) profile.points = System.Convert.ToInt32(points);
            if (dict.TryGetValue("wins", out object wins)) profile.wins = System.Convert.ToInt32(wins);
            if (dict.TryGetValue("losses", out object losses)) profile.losses = System.Convert.ToInt32(losses);
            if (dict.TryGetValue("totalGames", out object totalGames)) profile.totalGames = System.Convert.ToInt32(totalGames);
            // winRate is stored as a whole number. A fractional value such as 66.6 becomes 67,
            // because Convert.ToInt32 rounds to the nearest integer with ties going to even, so
            // 2.5 becomes 2 and 3.5 becomes 4.
            if (dict.TryGetValue("winRate", out object winRate)) profile.winRate = System.Convert.ToInt32(winRate);
            // ToSingle narrows a double to the nearest float, so a value like 123.456789 keeps
            // only about seven significant digits.
            if (dict.TryGetValue("totalScore", out object totalScore)) profile.totalScore = System.Convert.ToSingle(totalScore);
            if (dict.TryGetValue("highestScore", out object highestScore)) profile.highestScore = System.Convert.ToSingle(highestScore);
            return profile;
        }
    }
    #endregion

    #region 房间列表

    [System.Serializable]
    public class RoomListItem
    {
        public string id;
        public string name;
        public string hostName;
        public int playerCount;
        public int maxPlayers;
        public bool hasPassword;
        public string status;

        /// <summary>
        /// Follows the same missing-key and conversion rules as PlayerProfile. The id is kept as a
        /// string through ToString, so a numeric 42 becomes "42", while RoomPlayer and GamePlayer
        /// convert their ids to int.
        /// </summary>
        public static RoomListItem FromDictionary(Dictionary<string, object> dict)
        {
            RoomListItem item = new RoomListItem();
            if (dict.TryGetValue("id", out object id)) item.id = id.ToString();
            if (dict.TryGetValue("name", out object name)) item.name = name.ToString();
            if (dict.TryGetValue("hostName", out object hostName)) item.hostName = hostName.ToString();
            if (dict.TryGetValue("playerCount", out object playerCount)) item.playerCount = System.Convert.ToInt32(playerCount);
            if (dict.TryGetValue("maxPlayers", out object maxPlayers)) item.maxPlayers = System.Convert.ToInt32(maxPlayers);
            // Convert.ToBoolean accepts a bool, a number where any non-zero value is true, or the
            // strings "True" and "False" in any letter case. Any other string throws
            // FormatException.
            if (dict.TryGetValue("hasPassword", out object hasPassword)) item.hasPassword = System.Convert.ToBoolean(hasPassword);
            if (dict.TryGetValue("status", out object status)) item.status = status.ToString();
            return item;
        }
    }
    
    /// 房间玩家
    [System.Serializable]
    public class RoomPlayer
    {
        public int id;
        public string name;
        public int points;
        public int wins;
        public int losses;
        public int winRate;
        public bool isReady;
        public bool isHost;

        /// <summary>
        /// Each flag is read on its own. Nothing here checks that exactly one player in a room has
        /// isHost set, or that isReady fits the room's status.
        /// </summary>
        public static RoomPlayer FromDictionary(Dictionary<string, object> dict)
        {
            RoomPlayer player = new RoomPlayer();
            if (dict.TryGetValue("id", out object id)) player.id = System.Convert.ToInt32(id);
            if (dict.TryGetValue("name", out object name)) player.name = name.ToString();
            if (dict.TryGetValue("points", out object points)) player.points = System.Convert.ToInt32(points);
            if (dict.TryGetValue("wins", out object wins)) player.wins = System.Convert.ToInt32(wins);
            if (dict.TryGetValue("losses", out object losses)) player.losses = System.Convert.ToInt32(losses);
            if (dict.TryGetValue("winRate", out object winRate)) player.winRate = System.Convert.ToInt32(winRate);
            if (dict.TryGetValue("isReady", out object isReady)) player.isReady = System.Convert.ToBoolean(isReady);
            if (dict.TryGetValue("isHost", out object isHost)) player.isHost = System.Convert.ToBoolean(isHost);
            return player;
        }
    }
    #endregion

    #region 房间模块

    /// <summary>
    /// Numbered 0 to 2 in declaration order. RoomListItem.status and RoomData.status keep the raw
    /// server string, and these parsers never convert that string to this enum.
    /// </summary>
    public enum RoomStatus
    {
        Waiting,
        Playing,
        Finished
    }
    
    /// 房间数据（包含玩家列表）
    [System.Serializable]
    public class RoomData
    {
        public string id;
        public string name;
        public int hostId;
        public string hostName;
        public int maxPlayers;
        public bool hasPassword;
        public string password;
        public int playerCount;
        public string status;
        /// <summary>
        /// Starts as an empty list, so a RoomData built with new, or parsed without a usable
        /// players array, has a non-null list of length zero.
        /// </summary>
        public List<RoomPlayer> players = new List<RoomPlayer>();

        /// <summary>
        /// Scalar fields follow the same rules as RoomListItem. Note that id stays a string while
        /// hostId is converted to int, so comparing hostId with RoomPlayer.id is an int-to-int
        /// comparison.
        /// </summary>
        public static RoomData FromDictionary(Dictionary<string, object> dict)
        {
            RoomData room = new RoomData();
            
            if (dict.TryGetValue("id", out object id)) room.id = id.ToString();
            if (dict.TryGetValue("name", out object name)) room.name = name.ToString();
            if (dict.TryGetValue("hostId", out object hostId)) room.hostId = System.Convert.ToInt32(hostId);
            if (dict.TryGetValue("hostName", out object hostName)) room.hostName = hostName.ToString();
            if (dict.TryGetValue("maxPlayers", out object maxPlayers)) room.maxPlayers = System.Convert.ToInt32(maxPlayers);
            if (dict.TryGetValue("hasPassword", out object hasPassword)) room.hasPassword = System.Convert.ToBoolean(hasPassword);
            // Unlike the other string fields in this parser, password uses the null-conditional
            // call, so a key present with a null value leaves password null instead of throwing.
            if (dict.TryGetValue("password", out object password)) room.password = password?.ToString();
            if (dict.TryGetValue("playerCount", out object playerCount)) room.playerCount = System.Convert.ToInt32(playerCount);
            if (dict.TryGetValue("status", out object status)) room.status = status.ToString();
            
            // The players value replaces the default list only when it is a List<object>. Any
            // other type, including null, keeps the empty default list.
            if (dict.TryGetValue("players", out object players))
            {
                if (players is List<object> playersList)
                {
                    room.players = new List<RoomPlayer>();
                    foreach (var item in playersList)
                    {
                        // Entries that are not Dictionary<string, object> are dropped silently. As
                        // a result, players.Count can be lower than the separately read
                        // playerCount, and nothing here reconciles the two.
                        if (item is Dictionary<string, object> playerDict)
                        {
                            room.players.Add(RoomPlayer.FromDictionary(playerDict));
                        }
                    }
                }
            }
            
            return room;
        }
    }
    #endregion

    #region 游戏数据

    /// 玩家射击数据
    [System.Serializable]
    public class ShotData
    {
        public int playerId;
        public string playerName;
        public int round;               // 当前轮次(1/2)
        public int shotNumber;          // 全局枪号(1~10)
        public int roundShotCount;      // 本轮已射枪数(1~5)
        public float bulletLocalX;
        public float bulletLocalY;
        public float score;
        public List<float> roundScores; // 各轮分数列表
        public float totalScore;
        /// <summary>
        /// Read with ToInt64, so values above int.MaxValue (2,147,483,647) fit. Convert.ToInt32
        /// would reject such values with an OverflowException.
        /// </summary>
        public long timestamp;
        public bool isTimeout;          // 是否超时

        /// <summary>
        /// Scalar fields follow the same missing-key and Convert rules as the other parsers. Only
        /// roundScores needs special handling, below.
        /// </summary>
        public static ShotData FromDictionary(Dictionary<string, object> dict)
        {
            ShotData data = new ShotData();
            if (dict.TryGetValue("playerId", out object id)) data.playerId = System.Convert.ToInt32(id);
            if (dict.TryGetValue("playerName", out object name)) data.playerName = name.ToString();
            if (dict.TryGetValue("round", out object round)) data.round = System.Convert.ToInt32(round);
            if (dict.TryGetValue("shotNumber", out object shotNumber)) data.shotNumber = System.Convert.ToInt32(shotNumber);
            if (dict.TryGetValue("roundShotCount", out object roundShotCount)) data.roundShotCount = System.Convert.ToInt32(roundShotCount);
            if (dict.TryGetValue("bulletLocalX", out object x)) data.bulletLocalX = System.Convert.ToSingle(x);
            if (dict.TryGetValue("bulletLocalY", out object y)) data.bulletLocalY = System.Convert.ToSingle(y);
            if (dict.TryGetValue("score", out object score)) data.score = System.Convert.ToSingle(score);
            if (dict.TryGetValue("totalScore", out object totalScore)) data.totalScore = System.Convert.ToSingle(totalScore);
            if (dict.TryGetValue("timestamp", out object timestamp)) data.timestamp = System.Convert.ToInt64(timestamp);
            if (dict.TryGetValue("isTimeout", out object isTimeout)) data.isTimeout = System.Convert.ToBoolean(isTimeout);
            
            // 解析roundScores数组
            data.roundScores = new List<float>();
            // roundScores is reset to a new empty list before the lookup, so it is never null
            // after FromDictionary, even when the key is missing or its value is not a list. Each
            // element goes through ToSingle, so a null element adds 0 and a non-numeric string
            // throws.
            if (dict.TryGetValue("roundScores", out object roundScores))
            {
                if (roundScores is List<object> scoresList)
                {
                    foreach (var s in scoresList)
                    {
                        data.roundScores.Add(System.Convert.ToSingle(s));
                    }
                }
            }

            return data;
        }
    }
    
    /// 轮次开始数据
    [System.Serializable]
    public class RoundStartData
    {
        public int round;               // 轮次(1/2)
        public int totalRounds;         // 总轮次(2)
        public int shotsPerRound;       // 每轮枪数(5)
        public float roundTime;         // 每轮秒数(60)
        /// <summary>
        /// Starts empty so a RoundStartData with no usable scores map still has a non-null
        /// dictionary keyed by player id.
        /// </summary>
        public Dictionary<int, float> scores = new Dictionary<int, float>();  // 当前排名分数
        public List<GamePlayer> playerOrder = new List<GamePlayer>();       // 打枪顺序

        public static RoundStartData FromDictionary(Dictionary<string, object> dict)
        {
            RoundStartData data = new RoundStartData();
            if (dict.TryGetValue("round", out object round)) data.round = System.Convert.ToInt32(round);
            if (dict.TryGetValue("totalRounds", out object totalRounds)) data.totalRounds = System.Convert.ToInt32(totalRounds);
            if (dict.TryGetValue("shotsPerRound", out object shotsPerRound)) data.shotsPerRound = System.Convert.ToInt32(shotsPerRound);
            if (dict.TryGetValue("roundTime", out object roundTime)) data.roundTime = System.Convert.ToSingle(roundTime);
            
            // 解析scores字典
            if (dict.TryGetValue("scores", out object scores))
            {
                // The incoming map has string keys, and each key is converted to an int id, so
                // "12" becomes player 12. A key such as "abc" makes Convert.ToInt32 throw
                // FormatException and abort the parse. RejoinGameData uses int.TryParse instead
                // and skips such keys.
                if (scores is Dictionary<string, object> scoresDict)
                {
                    data.scores = new Dictionary<int, float>();
                    foreach (var item in scoresDict)
                    {
                        int playerId = System.Convert.ToInt32(item.Key);
                        float score = System.Convert.ToSingle(item.Value);
                        // Assigning through the indexer instead of Add means keys that convert to
                        // the same id, such as "7" and "07", do not throw. The later one in
                        // enumeration order overwrites the earlier.
                        data.scores[playerId] = score;
                    }
                }
            }
            
            // 解析playerOrder列表
            if (dict.TryGetValue("playerOrder", out object playerOrder))
            {
                // List order from the message is preserved as the shooting order. Non-dictionary
                // entries are skipped, which moves every later player up one position.
                if (playerOrder is List<object> orderList)
                {
                    data.playerOrder = new List<GamePlayer>();
                    foreach (var item in orderList)
                    {
                        if (item is Dictionary<string, object> playerDict)
                        {
                            data.playerOrder.Add(GamePlayer.FromDictionary(playerDict));
                        }
                    }
                }
            }

            return data;
        }
    }
    
    /// 轮次结束数据
    [System.Serializable]
    public class RoundEndData
    {
        public int round;                                       // 当前轮次
        public Dictionary<int, float> scores = new Dictionary<int, float>();  // 总分数
        /// <summary>
        /// Keyed by int player id, with each player's records in message order for the round being
        /// reported.
        /// </summary>
        public Dictionary<int, List<ShotRecord>> shots = new Dictionary<int, List<ShotRecord>>();  // 当前轮的所有枪记录

        /// <summary>
        /// The scores map follows the same string-to-int key rules as RoundStartData. A non-numeric
        /// key in either scores or shots throws and stops the parse.
        /// </summary>
        public static RoundEndData FromDictionary(Dictionary<string, object> dict)
        {
            RoundEndData data = new RoundEndData();
            if (dict.TryGetValue("round", out object round)) data.round = System.Convert.ToInt32(round);
            
            // 解析scores字典
            if (dict.TryGetValue("scores", out object scores))
            {
                if (scores is Dictionary<string, object> scoresDict)
                {
                    data.scores = new Dictionary<int, float>();
                    foreach (var item in scoresDict)
                    {
                        int playerId = System.Convert.ToInt32(item.Key);
                        float score = System.Convert.ToSingle(item.Value);
                        data.scores[playerId] = score;
                    }
                }
            }
            
            // 解析shots字典
            if (dict.TryGetValue("shots", out object shots))
            {
                if (shots is Dictionary<string, object> shotsDict)
                {
                    data.shots = new Dictionary<int, List<ShotRecord>>();
                    foreach (var kvp in shotsDict)
                    {
                        int playerId = System.Convert.ToInt32(kvp.Key);
                        List<ShotRecord> records = new List<ShotRecord>();
                        
                        // A player key whose value is not a list still gets an entry mapped to an
                        // empty record list. Every convertible key in the message therefore
                        // appears in shots, even with no usable records.
                        if (kvp.Value is List<object> recordsList)
                        {
                            foreach (var recordItem in recordsList)
                            {
                                if (recordItem is Dictionary<string, object> recordDict)
                                {
                                    records.Add(ShotRecord.FromDictionary(recordDict));
                                }
                            }
                        }
                        // The indexer overwrites, so two keys that convert to the same id keep
                        // only the later list.
                        data.shots[playerId] = records;
                    }
                }
            }

            return data;
        }
    }
    
    /// 射击记录（用于结算历史和断线重连补射击轨迹）
    [System.Serializable]
    public class ShotRecord
    {
        public int round;               // 当前轮次(1/2)
        public int shotNumber;
        public float score;
        public float bulletLocalX;
        public float bulletLocalY;
        public long timestamp;
        public bool isTimeout;          // 是否超时

        /// <summary>
        /// Carries the same per-shot fields as ShotData, but no player id or running totals. The
        /// owning player is the int key of the dictionary that holds the list, in
        /// RoundEndData.shots and RejoinGameData.shots.
        /// </summary>
        public static ShotRecord FromDictionary(Dictionary<string, object> dict)
        {
            ShotRecord record = new ShotRecord();
            if (dict.TryGetValue("round", out object round)) record.round = System.Convert.ToInt32(round);
            if (dict.TryGetValue("shotNumber", out object shotNumber)) record.shotNumber = System.Convert.ToInt32(shotNumber);
            if (dict.TryGetValue("score", out object score)) record.score = System.Convert.ToSingle(score);
            if (dict.TryGetValue("bulletLocalX", out object x)) record.bulletLocalX = System.Convert.ToSingle(x);
            if (dict.TryGetValue("bulletLocalY", out object y)) record.bulletLocalY = System.Convert.ToSingle(y);
            if (dict.TryGetValue("timestamp", out object timestamp)) record.timestamp = System.Convert.ToInt64(timestamp);
            if (dict.TryGetValue("isTimeout", out object isTimeout)) record.isTimeout = System.Convert.ToBoolean(isTimeout);
            return record;
        }
    }
    
    /// 轮次间休息数据
    [System.Serializable]
    public class RoundBreakData
    {
        /// <summary>
        /// The existing comment gives 2 as the expected next round. The value is taken from the
        /// message as is, with no check against TOTAL_ROUNDS.
        /// </summary>
        public int nextRound;           // 下一轮次(2)
        public float breakTime;         // 休息时间(5秒)
        public Dictionary<int, float> scores = new Dictionary<int, float>();  // 当前分数

        public static RoundBreakData FromDictionary(Dictionary<string, object> dict)
        {
            RoundBreakData data = new RoundBreakData();
            if (dict.TryGetValue("nextRound", out object nextRound)) data.nextRound = System.Convert.ToInt32(nextRound);
            // Read from the message as a float in the same units as ROUND_BREAK_TIME, but never
            // compared with that constant.
            if (dict.TryGetValue("breakTime", out object breakTime)) data.breakTime = System.Convert.ToSingle(breakTime);
            
            // 解析scores字典
            if (dict.TryGetValue("scores", out object scores))
            {
                if (scores is Dictionary<string, object> scoresDict)
                {
                    data.scores = new Dictionary<int, float>();
                    foreach (var item in scoresDict)
                    {
                        int playerId = System.Convert.ToInt32(item.Key);
                        float score = System.Convert.ToSingle(item.Value);
                        data.scores[playerId] = score;
                    }
                }
            }
            
            return data;
        }
    }
    
    /// 游戏准备数据（包含入场费扣费信息和打枪顺序）
    [System.Serializable]
    public class GamePreparingData
    {
        /// <summary>
        /// Parsed as a whole number, with Convert.ToInt32 rounding any fractional value.
        /// </summary>
        public int entryFee;            // 扣除的入场费
        public int totalRounds;         // 总轮次(2)
        public int shotsPerRound;       // 每轮枪数(5)
        public float roundTime;         // 每轮秒数(60)
        public List<GamePlayer> playerOrder = new List<GamePlayer>();  // 打枪顺序
        public Dictionary<int, float> scores = new Dictionary<int, float>();  // 初始分数

        /// <summary>
        /// Parses playerOrder before scores, each with the same rules as in RoundStartData. A
        /// malformed scores key therefore throws only after playerOrder has been read into the
        /// unreturned object.
        /// </summary>
        public static GamePreparingData FromDictionary(Dictionary<string, object> dict)
        {
            GamePreparingData data = new GamePreparingData();
            if (dict.TryGetValue("entryFee", out object entryFee)) data.entryFee = System.Convert.ToInt32(entryFee);
            if (dict.TryGetValue("totalRounds", out object totalRounds)) data.totalRounds = System.Convert.ToInt32(totalRounds);
            if (dict.TryGetValue("shotsPerRound", out object shotsPerRound)) data.shotsPerRound = System.Convert.ToInt32(shotsPerRound);
            if (dict.TryGetValue("roundTime", out object roundTime)) data.roundTime = System.Convert.ToSingle(roundTime);
            
            // 解析playerOrder列表
            if (dict.TryGetValue("playerOrder", out object playerOrder))
            {
                if (playerOrder is List<object> orderList)
                {
                    data.playerOrder = new List<GamePlayer>();
                    foreach (var item in orderList)
                    {
                        if (item is Dictionary<string, object> playerDict)
                        {
                            data.playerOrder.Add(GamePlayer.FromDictionary(playerDict));
                        }
                    }
                }
            }
            
            // 解析scores字典
            if (dict.TryGetValue("scores", out object scores))
            {
                if (scores is Dictionary<string, object> scoresDict)
                {
                    data.scores = new Dictionary<int, float>();
                    foreach (var item in scoresDict)
                    {
                        int playerId = System.Convert.ToInt32(item.Key);
                        float score = System.Convert.ToSingle(item.Value);
                        data.scores[playerId] = score;
                    }
                }
            }

            return data;
        }
    }
    
    /// 游戏状态数据（用于重连）
    [System.Serializable]
    public class GameStateData
    {
        public int round;                // 当前轮次(1/2)
        public int totalRounds;          // 总轮次(2)
        public int shotsPerRound;        // 每轮枪数(5)
        public float roundTime;          // 每轮秒数(60)
        public List<GamePlayer> playerOrder = new List<GamePlayer>();
        public Dictionary<int, float> scores = new Dictionary<int, float>();
        public Dictionary<int, int> roundShotCounts = new Dictionary<int, int>();  // 各玩家本轮枪数

        /// <summary>
        /// Applies RoundStartData's rules to the round settings, playerOrder and scores. A scores
        /// key that is not a number throws FormatException.
        /// </summary>
        public static GameStateData FromDictionary(Dictionary<string, object> dict)
        {
            GameStateData data = new GameStateData();
            if (dict.TryGetValue("round", out object round)) data.round = System.Convert.ToInt32(round);
            if (dict.TryGetValue("totalRounds", out object totalRounds)) data.totalRounds = System.Convert.ToInt32(totalRounds);
            if (dict.TryGetValue("shotsPerRound", out object shotsPerRound)) data.shotsPerRound = System.Convert.ToInt32(shotsPerRound);
            if (dict.TryGetValue("roundTime", out object roundTime)) data.roundTime = System.Convert.ToSingle(roundTime);
            
            // 解析playerOrder列表
            if (dict.TryGetValue("playerOrder", out object playerOrder))
            {
                if (playerOrder is List<object> orderList)
                {
                    data.playerOrder = new List<GamePlayer>();
                    foreach (var item in orderList)
                    {
                        if (item is Dictionary<string, object> playerDict)
                        {
                            data.playerOrder.Add(GamePlayer.FromDictionary(playerDict));
                        }
                    }
                }
            }
            
            // 解析scores字典
            if (dict.TryGetValue("scores", out object scores))
            {
                if (scores is Dictionary<string, object> scoresDict)
                {
                    data.scores = new Dictionary<int, float>();
                    foreach (var item in scoresDict)
                    {
                        int playerId = System.Convert.ToInt32(item.Key);
                        float score = System.Convert.ToSingle(item.Value);
                        data.scores[playerId] = score;
                    }
                }
            }

            return data;
        }
    }
    
    /// 游戏玩家（简化版，用于gameStart和gameState）
    [System.Serializable]
    public class GamePlayer
    {
        public int id;
        public string name;

        /// <summary>
        /// Reads only id and name; any other keys in the incoming player object are ignored.
        /// </summary>
        public static GamePlayer FromDictionary(Dictionary<string, object> dict)
        {
            GamePlayer player = new GamePlayer();
            if (dict.TryGetValue("id", out object id)) player.id = System.Convert.ToInt32(id);
            if (dict.TryGetValue("name", out object name)) player.name = name.ToString();
            return player;
        }
    }
    
    /// 排行榜条目
    [System.Serializable]
    public class LeaderboardEntry
    {
        public int playerId;
        public string playerName;
        public float totalScore;
        public int placement;
        public int pointsEarned;
        public int netChange;
        public int totalPoints;
        public bool isRefund;

        /// <summary>
        /// placement is converted with Convert.ToInt32, so a missing key leaves 0, the same value a
        /// player with no placement would show.
        /// </summary>
        public static LeaderboardEntry FromDictionary(Dictionary<string, object> dict)
        {
            LeaderboardEntry entry = new LeaderboardEntry();
            if (dict.TryGetValue("playerId", out object playerId)) entry.playerId = System.Convert.ToInt32(playerId);
            if (dict.TryGetValue("playerName", out object playerName)) entry.playerName = playerName.ToString();
            if (dict.TryGetValue("totalScore", out object totalScore)) entry.totalScore = System.Convert.ToSingle(totalScore);
            if (dict.TryGetValue("placement", out object placement)) entry.placement = System.Convert.ToInt32(placement);
            return entry;
        }
    }
    
    /// 积分变化数据
    [System.Serializable]
    public class PointChangeData
    {
        public int playerId;
        public string playerName;
        public int rank;
        public int pointsEarned;
        public int netChange;
        public int totalPoints;
        public bool isRefund;

        public static PointChangeData FromDictionary(Dictionary<string, object> dict)
        {
            PointChangeData data = new PointChangeData();
            if (dict.TryGetValue("playerId", out object playerId)) data.playerId = System.Convert.ToInt32(playerId);
            if (dict.TryGetValue("playerName", out object playerName)) data.playerName = playerName.ToString();
            // rank is converted with Convert.ToInt32 like the other integer fields, so a missing
            // key leaves it at 0.
            if (dict.TryGetValue("rank", out object rank)) data.rank = System.Convert.ToInt32(rank);
            if (dict.TryGetValue("pointsEarned", out object pointsEarned)) data.pointsEarned = System.Convert.ToInt32(pointsEarned);
            // netChange can be negative. Convert.ToInt32 handles signed numbers and numeric
            // strings such as "-10" as well as positive ones.
            if (dict.TryGetValue("netChange", out object netChange)) data.netChange = System.Convert.ToInt32(netChange);
            if (dict.TryGetValue("totalPoints", out object totalPoints)) data.totalPoints = System.Convert.ToInt32(totalPoints);
            // Parsed with Convert.ToBoolean under the same rules as the room flags, so a numeric 1
            // also reads as true.
            if (dict.TryGetValue("isRefund", out object isRefund)) data.isRefund = System.Convert.ToBoolean(isRefund);
            return data;
        }
    }
    
    /// 游戏结束数据
    [System.Serializable]
    public class GameOverData
    {
        /// <summary>
        /// Both lists start empty, so a GameOverData whose message lacks leaderboard or
        /// pointChanges still exposes non-null, zero-length lists.
        /// </summary>
        public List<LeaderboardEntry> leaderboard = new List<LeaderboardEntry>();
        public List<PointChangeData> pointChanges = new List<PointChangeData>();
        public float countdown;
        public bool isEarlyEnd;
        public bool isTie;
        public string earlyEndReason;
        public string message;

        public static GameOverData FromDictionary(Dictionary<string, object> dict)
        {
            GameOverData data = new GameOverData();
            // A fractional or string countdown such as "5.5" is accepted, since ToSingle parses
            // numeric strings.
            if (dict.TryGetValue("countdown", out object countdown)) data.countdown = System.Convert.ToSingle(countdown);
            if (dict.TryGetValue("isEarlyEnd", out object isEarlyEnd)) data.isEarlyEnd = System.Convert.ToBoolean(isEarlyEnd);
            if (dict.TryGetValue("isTie", out object isTie)) data.isTie = System.Convert.ToBoolean(isTie);
            // earlyEndReason and message use the null-conditional call, so a key present with a
            // null value leaves the field null instead of throwing.
            if (dict.TryGetValue("earlyEndReason", out object earlyEndReason)) data.earlyEndReason = earlyEndReason?.ToString();
            if (dict.TryGetValue("message", out object message)) data.message = message?.ToString();
            
            if (dict.TryGetValue("leaderboard", out object leaderboard))
            {
                // The leaderboard list keeps message order. Non-dictionary entries are dropped, so
                // list positions may not match the placement values.
                if (leaderboard is List<object> leaderboardList)
                {
                    data.leaderboard = new List<LeaderboardEntry>();
                    foreach (var item in leaderboardList)
                    {
                        if (item is Dictionary<string, object> entryDict)
                        {
                            data.leaderboard.Add(LeaderboardEntry.FromDictionary(entryDict));
                        }
                    }
                }
            }
            
            if (dict.TryGetValue("pointChanges", out object pointChanges))
            {
                // Parsed independently of leaderboard, so the two lists may differ in length and
                // order. Matching entries must go by playerId, not by index.
                if (pointChanges is List<object> changesList)
                {
                    data.pointChanges = new List<PointChangeData>();
                    foreach (var item in changesList)
                    {
                        if (item is Dictionary<string, object> changeDict)
                        {
                            data.pointChanges.Add(PointChangeData.FromDictionary(changeDict));
                        }
                    }
                }
            }

            return data;
        }
    }
    
    /// 排行榜玩家（积分榜数据）
    [System.Serializable]
    public class RankingPlayer
    {
        public int rank;
        public string name;
        public int points;
        public int wins;
        public int losses;
        public int winRate;

        /// <summary>
        /// Reads rank and the profile totals; a missing rank leaves 0, and winRate is rounded to a
        /// whole number like PlayerProfile.winRate.
        /// </summary>
        public static RankingPlayer FromDictionary(Dictionary<string, object> dict)
        {
            RankingPlayer player = new RankingPlayer();
            if (dict.TryGetValue("rank", out object rank)) player.rank = System.Convert.ToInt32(rank);
            if (dict.TryGetValue("name", out object name)) player.name = name.ToString();
            if (dict.TryGetValue("points", out object points)) player.points = System.Convert.ToInt32(points);
            if (dict.TryGetValue("wins", out object wins)) player.wins = System.Convert.ToInt32(wins);
            if (dict.TryGetValue("losses", out object losses)) player.losses = System.Convert.ToInt32(losses);
            if (dict.TryGetValue("winRate", out object winRate)) player.winRate = System.Convert.ToInt32(winRate);
            return player;
        }
    }
    
    /// 重连数据（通过 rejoinGame 命令返回）
    [System.Serializable]
    public class RejoinGameData
    {
        public string status; // waiting/playing/prepare/finished
        public int round;                                          // 当前轮次(1/2)
        /// <summary>
        /// None of the collection fields has an initializer, so a RejoinGameData created with new
        /// has all six as null until FromDictionary assigns them.
        /// </summary>
        public Dictionary<int, float> scores;
        public Dictionary<int, int> roundShotCount;  // 各玩家当前轮已射次数
        public List<GamePlayer> playerOrder;
        public int totalRounds;        // 总轮次(2)
        public int shotsPerRound;      // 每轮枪数(5)
        public float roundTime;        // 每轮秒数(60)
        public long roundStartTime;    // 当前轮次开始时间（服务器端，毫秒戳）
        public Dictionary<int, List<ShotRecord>> shots; // 玩家射击记录
        public bool isEarlyEnd; // 是否提前结束
        public string earlyEndReason; // 提前结束原因
        public List<LeaderboardEntry> leaderboard; // 排行榜数据（finished 状态用）
        public List<PointChangeData> pointChanges; // 积分变动（finished 状态用）

        /// <summary>
        /// Every collection is set to a new empty instance before its key is looked up. After this
        /// parse, scores, roundShotCount, playerOrder, shots, leaderboard and pointChanges are
        /// therefore never null.
        /// </summary>
        public static RejoinGameData FromDictionary(Dictionary<string, object> dict)
        {
            RejoinGameData data = new RejoinGameData();
            // status is read with a plain ToString, so a status key present with a null value
            // throws NullReferenceException.
            if (dict.TryGetValue("status", out object status)) data.status = status.ToString();
            if (dict.TryGetValue("round", out object round)) data.round = System.Convert.ToInt32(round);
            if (dict.TryGetValue("totalRounds", out object totalRounds)) data.totalRounds = System.Convert.ToInt32(totalRounds);
            if (dict.TryGetValue("shotsPerRound", out object shotsPerRound)) data.shotsPerRound = System.Convert.ToInt32(shotsPerRound);
            if (dict.TryGetValue("roundTime", out object roundTime)) data.roundTime = System.Convert.ToSingle(roundTime);
            // Read as a 64-bit value so it holds values beyond int range. Elapsed time from it
            // would need a clock in the same units.
            if (dict.TryGetValue("roundStartTime", out object roundStartTime)) data.roundStartTime = System.Convert.ToInt64(roundStartTime);
            if (dict.TryGetValue("isEarlyEnd", out object isEarlyEnd)) data.isEarlyEnd = System.Convert.ToBoolean(isEarlyEnd);
            if (dict.TryGetValue("earlyEndReason", out object earlyEndReason)) data.earlyEndReason = earlyEndReason?.ToString();

            // 解析scores
            data.scores = new Dictionary<int, float>();
            if (dict.TryGetValue("scores", out object scores))
            {
                if (scores is Dictionary<string, object> scoresDict)
                {
                    foreach (var item in scoresDict)
                    {
                        // int.TryParse skips keys that are not integers instead of throwing. It
                        // accepts surrounding whitespace, so " 12" becomes 12. The value side
                        // still goes through ToSingle and can throw on a non-numeric string.
                        if (int.TryParse(item.Key, out int playerId))
                            data.scores[playerId] = System.Convert.ToSingle(item.Value);
                    }
                }
            }

            // 解析roundShotCount
            data.roundShotCount = new Dictionary<int, int>();
            if (dict.TryGetValue("roundShotCount", out object roundShotCount))
            {
                if (roundShotCount is Dictionary<string, object> shotCountDict)
                {
                    foreach (var item in shotCountDict)
                    {
                        // Same key handling as scores. A value such as 3.6 becomes 4, because
                        // ToInt32 rounds to the nearest integer.
                        if (int.TryParse(item.Key, out int playerId))
                            data.roundShotCount[playerId] = System.Convert.ToInt32(item.Value);
                    }
                }
            }

            // 解析playerOrder
            data.playerOrder = new List<GamePlayer>();
            if (dict.TryGetValue("playerOrder", out object playerOrder))
            {
                if (playerOrder is List<object> orderList)
                {
                    foreach (var item in orderList)
                    {
                        if (item is Dictionary<string, object> playerDict)
                            data.playerOrder.Add(GamePlayer.FromDictionary(playerDict));
                    }
                }
            }

            // 解析shots
            data.shots = new Dictionary<int, List<ShotRecord>>();
            if (dict.TryGetValue("shots", out object shots))
            {
                if (shots is Dictionary<string, object> shotsDict)
                {
                    foreach (var kvp in shotsDict)
                    {
                        // A key that does not parse is skipped entirely, with no empty entry,
                        // whereas RoundEndData throws on it. A parsed key whose value is not a
                        // list still maps to an empty list.
                        if (int.TryParse(kvp.Key, out int playerId))
                        {
                            var records = new List<ShotRecord>();
                            if (kvp.Value is List<object> recordsList)
                            {
                                foreach (var item in recordsList)
                                {
                                    if (item is Dictionary<string, object> recordDict)
                                        records.Add(ShotRecord.FromDictionary(recordDict));
                                }
                            }
                            data.shots[playerId] = records;
                        }
                    }
                }
            }

            // 解析leaderboard
            data.leaderboard = new List<LeaderboardEntry>();
            // Built in message order from dictionary entries only. It is filled whatever the
            // status, although the field comment ties it to the finished state.
            if (dict.TryGetValue("leaderboard", out object leaderboard))
            {
                if (leaderboard is List<object> leaderboardList)
                {
                    foreach (var item in leaderboardList)
                    {
                        if (item is Dictionary<string, object> entryDict)
                            data.leaderboard.Add(LeaderboardEntry.FromDictionary(entryDict));
                    }
                }
            }

            // 解析pointChanges
            data.pointChanges = new List<PointChangeData>();
            // Parsed the same way as leaderboard and independently of it, so entries must be
            // matched by playerId rather than by position.
            if (dict.TryGetValue("pointChanges", out object pointChanges))
            {
                if (pointChanges is List<object> changesList)
                {
                    foreach (var item in changesList)
                    {
                        if (item is Dictionary<string, object> changeDict)
                            data.pointChanges.Add(PointChangeData.FromDictionary(changeDict));
                    }
                }
            }

            return data;
        }
    }
    #endregion
}
