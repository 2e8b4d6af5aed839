using System;
using System.Collections;
using System.Collections.Generic;

using Chat.Message;
using UnityEngine;
using yIRC;

/// <summary>
/// 
/// Класс обеспечивает подключение к серверу чата. ChatManager работает с классами:
///  - IrcClient (из yIRC) - клиент (аспект IIrcClient).
///  - IrcUser (из yIRC) - объект подключившегося пользователя, тесно связан с IrcClient.
///  - ChatMessage (из Chat.Message) - тело сообщения.
/// </summary>
public class ChatManager : MonoBehaviour, IrcClient.IListConsumer<ChannelInfo> 
{

    #region Константы

    // Префикс ника при подключении к серверу чата
    public static readonly string NickNameSeparator = "u";

    // Серверный канал, оповещения на который производятся для всех
    public static readonly string ChatChannelServer = "--server--";

    public static readonly string HistoryChatSeparator = "<*";
    
    // Глобальный канал для всех игроков
    public static readonly string ChatChannelGlobal = "#iron5";

    //support channel
    public static readonly string ChatChannelSupport = "#help";

    // Порт для подключения к серверу чата
    private const int Port = 6667;

    // Синглтон
    public static ChatManager Instance;

    #endregion Константы

    #region Свойства и поля

    // IP-сервер чата
    public static string IPSERVER = "203.0.113.10";

    public static string ChatChannelClan = string.Empty;
    
    // ircClient, отвечает за работу с сервером чата
    public IrcClient ircClient;

    // Все каналы с сообщениями
    public Dictionary<string, List<ChatMessage>> channelsMessages = new Dictionary<string, List<ChatMessage>>();

    // Активный на данный момент канал
    public string activeChannel = ChatChannelServer;
    
    // Событие при получении сообщения
    public Action<ChatMessage> OnReceiveMessage;

    private static Dictionary<string, string> namesDic = new Dictionary<string, string>();

    private bool isConnecting;

    private bool isRunning;

    private Coroutine autoReconnectRoutine;

    #endregion Свойства и поля

    #region Публичные методы

    #region Работа с ChatManager

    /// <summary>
    /// Вызывается при создании объекта.
    /// </summary>
    public void Awake()
    {
        // Ставим наш объект как синглтон
        ChatManager.Instance = this;
        // Не удаляем объект при загрузке новой сцены
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Вызывается при запуске.
    /// </summary>
    private void Start()
    {
        // заполняем дефолтыне значения листа чатов
        this.channelsMessages[ChatChannelServer] = new List<ChatMessage>();
        this.Init();
    }

    public bool IsConnected()
    {
        return ircClient != null && ircClient.IsConnected;
    }

    /// <summary>
    /// Инициализация.
    /// </summary>
	public void Init()
	{
        // Если ircClient поделючен - отключаемся
        if (this.ircClient != null && this.ircClient.IsConnected)
        {
            this.ircClient.Disconnect();
        }
        
        this.activeChannel = ChatChannelServer;
        this.channelsMessages[ChatChannelServer] = new List<ChatMessage>();

		// Создаём клиент для ircClient
		this.ircClient = new IrcClient();
        // Кодировка для ircClient
		this.ircClient.Encoding = System.Text.Encoding.UTF8;
        // Задержка отправки сообщения
        this.ircClient.SendDelay = 200;
        this.ircClient.ActiveChannelSyncing = true;

        this.ircClient.AutoReconnect = true;
        this.ircClient.AutoRelogin = true;
        this.ircClient.AutoRejoin = true;
        
        // Регистрация обработчика для полученных сообщений
		this.ircClient.OnRawMessage += this.OnRawMessage;

        // Регистрация обработчика для сообщений приватного чата
        this.ircClient.OnQueryMessage += this.OnQueryMessage;

        // Регистрация обработчика выхода из канала
        this.ircClient.OnPart += this.OnIrcPart;
        
        // Регистрация обработчика на случай ошибки
        this.ircClient.OnError += this.OnIrcError;
        
        // Регистрация обработчика входа на канал
        this.ircClient.OnJoin += this.OnJoin;

        this.ircClient.OnAutoConnectError += this.OnIrcAutoConnectError;
        this.ircClient.OnConnectionError += this.OnIrcConnectionError;

        this.ircClient.RegisterChannelListConsumer(this);
	}

    public void AutoConnect()
    {
        if (isRunning)
            return;

        isRunning = true;
        this.autoReconnectRoutine = StartCoroutine(this.AutoReconnect());

        GetChatHistory(new string[] {
            GetGlobalChannel().Remove(0, 1),
            string.Empty + Query.instance.CurrentUser.clan_id,
            GetSupportChannel().Remove(0, 1)
        });
    }

    public void ClearChatHistory()
    {
        channelsMessages = new Dictionary<string, List<ChatMessage>>();
    }

    public void GetChatHistory(string[] channels, Action onComplete = null, Action<ChatMessage[][]> onGet = null, Action<RequestResult> onError = null)
    {
        var jsonObject = new Dictionary<string, object>();
        jsonObject.Add("sl", channels);
        Action<ChatMessage[][], string> success = delegate(ChatMessage[][] receivedData, string receivedString)
        {
            if (onComplete != null)
                onComplete();
            if (receivedData != null && receivedData.Length > 0)
            {
                for (int i = 0; i < receivedData.Length; i++)
                {
                    string channel = "#" + channels[i];
                    if (!channelsMessages.ContainsKey(channel))
                        channelsMessages[channel] = new List<ChatMessage>();
                    channelsMessages[channel].AddRange(receivedData[i]);
                    if (activeChannel == channel && OnReceiveMessage != null)
                        foreach (var message in receivedData[i])
                            OnReceiveMessage(message);
                }
                if (onGet != null)
                    onGet(receivedData);   
            }
                
        };
        NetworkHelper.SendReceiveData<ChatMessage[][]>(
            "GetChatHistory",
            JsonHelper.ToJson(jsonObject),
            success,
            onError
            );
    }

    public void AddMessageToHistory(string channel, ChatMessage chatMessage, Action onComplete = null, Action<RequestResult> onGet = null, Action<RequestResult> onError = null)
    {
        var jsonObject = new Dictionary<string, object>();
        var messageArray = new string[] {
            channel,
            this.FormatLoginName(chatMessage.level, Tanks.TriHex.GetCode(chatMessage.userId), chatMessage.clanName, chatMessage.clanId, chatMessage.vip),
            chatMessage.userName,
            chatMessage.message
        };

        jsonObject.Add("sl", messageArray);
        Action<RequestResult, string> success = delegate(RequestResult receivedData, string receivedString)
        {
            if (onComplete != null)
                onComplete();
            if (receivedData != null && receivedData.Data == "OK" && onGet != null)
                onGet(receivedData);
        };
        NetworkHelper.SendReceiveData<RequestResult>(
            "AddMessageToHistory",
            JsonHelper.ToJson(jsonObject),
            success,
            onError
            );
    }

	/// <summary>
	/// Вызывается при подключении игрока к чату.
	/// </summary>
    private void Connect()
    {
        var user = Query.instance.CurrentUser;
        var clan = Query.instance.clan;
        StartCoroutine(
			this.ConnectAndLogin(
			    IPSERVER,
				user,
				Tanks.TriHex.GetCode(user.id),
				clan != null ? clan.name : "0",
			    clan != null ? clan.id : 0
		    )
        );
    }

    /// <summary>
    /// Подключается к серверу чата, авторизуется и входит в глобальный и клановый каналы.
    /// </summary>
	private IEnumerator ConnectAndLogin(string serverAddress, Tanks.User user, string battleTag, string clanName, int clanId)
	{
		this.isConnecting = true;

		ConnectionException connectionException;
		try
		{
			// Подключаемся по адресу сервера с портом 6667
			this.ircClient.Connect(serverAddress, Port);
		}
		// ConnectionException - это когда ошибка при подключении.
		catch (ConnectionException connEx)
        {
            //записываем ее и останавливаем корутину ConnectAndLogin
            connectionException = connEx;
            Debug.Log("Couldn't connect! Reason: " + connectionException.Message);
            
            StopCoroutine("ConnectAndLogin");
        }
        finally
        {
            //ставим переменную в значение false
            isConnecting = false;
        }
        

        // Фиксируем состоялось ли подключение
        if (this.ircClient.IsConnected)
		{
			try
			{
                // Если состоялось - подключаемся к каналу
				this.ircClient.Login(this.FormatLoginName(user.level, battleTag, clanName, clanId, user.GetUserVIP()), user.name);
                this.ircClient.Join(GetGlobalChannel());
                this.JoinClanChat(user.clan_id, false);
			}
			// ConnectionException - это когда ошибка при подключении.
			catch (ConnectionException connEx)
			{
				// Печатаем сообщение, что же произошло
				connectionException = connEx;
				Debug.Log(connectionException.Message);
			}
			// Обычное исключение перехватывается здесь. Тут же его и показываем.
			catch (Exception e)
			{
				Debug.Log("Error occurred! Message: " + e.Message);
			}
		}

        yield break;
	}

    // Таймер с переподключениями
    private IEnumerator AutoReconnect()
    {
        this.isConnecting = false;
        // Если ircClient не null то:
        while (this.ircClient != null)
        {
            // ожидаем если мы подключены или в процессе подключения
            if (isConnecting || this.IsConnected())
            {
                yield return new WaitForSeconds(5);
            }
            else
            {
                // Иначе подключаемся.
                this.Connect();
                yield return new WaitForSeconds(60);
            }
            
        }
    }
    
    /// <summary>
    /// Меняет имя.
    /// </summary>
    public void ChangeName()
	{
        if (!IsConnected())
            return;
        var user = Query.instance.CurrentUser;
        var clan = Query.instance.clan;
        ircClient.Nick(FormatLoginName(user.level, Tanks.TriHex.GetCode(user.id), clan != null ? clan.name : "0", clan != null ? clan.id : 0, user.GetUserVIP()));
	}

    #endregion Работа с ChatManager

    /// <summary>
    /// Покидание игроком клан чата. 
    /// </summary>
    public void LeaveClanChat()
    {
        this.ircClient.Part(ChatChannelClan);
        this.ChangeName();
        ChatChannelClan = string.Empty;
    }

    /// <summary>
    /// Вход игрока в клан чат. 
    /// </summary>
    /// <param name="clanId">Идентификатор клана.</param>
    public void JoinClanChat(int clanId, bool changeName=true)
    {
        if (!IsConnected() || clanId <= 0)
            return;

        ChatChannelClan = String.Format("#{0}", clanId);
        ircClient.Join(ChatChannelClan);
        if (changeName)
            this.ChangeName();
    }

    /// <summary>
    /// Вход на канал.
    /// </summary>
    /// <param name="channelName">Имя канала.</param>
    public void JoinChannel(string channelName)
    {
        if (!IsConnected())
            return;
        ircClient.Join(channelName);
    }

    /// <summary>
    /// Отправить сообщение в чат.
    /// <param name="user">Информация о игроке</param>
    /// <param name="msg">Сообщение</param>
    /// </summary>
    public void PostMessage(Tanks.User user, Clan clan, string msg, Action<ChatMessage> onPostMessage = null)
    {
        if (IsConnected() && !string.IsNullOrEmpty(this.activeChannel) && 
            this.activeChannel != ChatChannelServer &&
            this.channelsMessages.ContainsKey(this.activeChannel))
        {
            //отправляет сообщение
            this.ircClient.SendMessage(SendType.Message, this.activeChannel, msg);


            // Добавляет сообщение в список сообщений
            List<ChatMessage> channel;
            if (!this.channelsMessages.TryGetValue(this.activeChannel, out channel))
            {
                this.channelsMessages[this.activeChannel] = new List<ChatMessage>();
			}

            var chatMessage = new ChatMessage { 
                userId = user.id,
                userName = user.name,
                message = msg, 
                clanId = user.clan_id, 
                clanName = clan != null? clan.name : string.Empty, 
                level = user.level,
                stamp = Query.LocalTimeToServer(Utility.TimeUtility.GetMs()),
                vip = user.GetUserVIP()
            };
            this.channelsMessages[this.activeChannel].Add(chatMessage);
            
            AddMessageToHistory(activeChannel, chatMessage, null, null, r => {
                Debug.Log(r.ErrorKey);
            });
            
            if (onPostMessage != null)
                onPostMessage(chatMessage);
        }
    }

    public void PrivateMessage(UserProfile user, string message)
    {
        if (!IsConnected())
            return;

        var privateName = string.Format("{0}{1}|{2}|{3}|{4}|{5}", 
            NickNameSeparator, 
            Tanks.TriHex.GetCode(user.id),
            user.level, 
            user.clan != null ? user.clan.name : "0", 
            user.clan != null ? user.clan.id : 0, 
            user.vip);

        ircClient.Privmsg(privateName, message);
    }

    private void PrivateMessage(string destination, string message)
    {
        if (!IsConnected())
            return;
        this.ircClient.Privmsg(destination, message);
    }

    #endregion Публичные методы

    #region Обработчики событий от IrcClient

    /// <summary>
    /// Вызывается при получении сообщения на канал, в котором находится игрок, также обрабатывает приглашения на дуэль.
    /// </summary>
    /// <param name="sender">IrcClient.</param>
    /// <param name="chatMessage">Текст сообщения.</param>
    private void OnRawMessage(object sender, IrcEventArgs chatMessage)
    {
        if (chatMessage.Data.Type == ReceiveType.QueryMessage)
        {
			if (Tanks.Heap.isInBattle)
				return;
			
            Debug.Log(chatMessage.Data.Message);
            string[] msgContent = chatMessage.Data.Message.Split('|');

            if (msgContent[0] == "duel" && msgContent.Length > 1)
            {
                if (msgContent[1] == "invite" && msgContent.Length > 3)
                {
                    DialogScreen.Show(msgContent[2] + " " + Localization.Get("duel.invite") + " " + msgContent[3], "DUEL", () =>
                    {
                        this.PrivateMessage(chatMessage.Data.Nick, "duel|accept");
                    }, () =>
                    {
                        this.PrivateMessage(chatMessage.Data.Nick, "duel|decline");
                    }, Localization.Get("mailbox.action.accept"), Localization.Get("mailbox.action.decline"));
                }
                else if (msgContent[1] == "room")
                {
                    int roomID;
                    if (msgContent.Length < 3 || !int.TryParse(msgContent[2], out roomID))
                        return;

                    MainScreen.instance.chatPanel.Expand();
                    var duelContext = new DuelContext
                    {
                        selectedTanks = Tanks.Heap.GetTankSelectionFromDevice(Tanks.BattleType.Duel)
                    };
                    MainScreen.instance.ShowSelectionUnits(duelContext, tanks =>
                    {
                        FightService.Instance.AcceptDuelInvite(roomID, Tanks.Heap.selectedSquadTotalPower, () =>
                        {
                            DuelMatchSearchOpponentPopup.Show(tanks);
                        });
                    }, null);

                }
                else if (msgContent[1] == "accept")
                {
                    DialogScreen.ShowInfo(Localization.Get("ACCEPTED"), null, null, () =>
                    {
                        NetworkMenu.instance.StartCoroutine(NetworkMenu.instance.CreateRoomForDuel(r =>
                        {
                            this.PrivateMessage(chatMessage.Data.Nick, "duel|room|" + r);
                            DuelMatchSearchOpponentPopup.Show(Tanks.Heap.selectedUnits);
                        }));
                    });
                }
                else if (msgContent[1] == "decline")
                {
                    string text = Localization.Get("DECLINED");
                    DialogScreen.ShowInfo(text, null, null, () =>
                    {
                        NetworkMenu.instance.StopCoroutines();
                        if (PhotonNetwork.room == null || (PhotonNetwork.room != null && PhotonNetwork.room.playerCount < Tanks.Heap.playerCount) )
                        {
                            PhotonNetwork.LeaveRoom();
                            FightService.Instance.KillRoom(NetworkMenu.roomID);
#pragma warning disable CS0618 // Тип или член устарел
                            NetworkMenu.cancelSearch = true;
#pragma warning restore CS0618 // Тип или член устарел
                            MainScreen.instance.ShowCampaignMap();
                        }
                        
                    });
                }
            }
            
            return;
        }

        // Если сообщение пришло с канала, то имя канала, иначе серверный канал
        var channelName = !string.IsNullOrEmpty(chatMessage.Data.Channel) && chatMessage.Data.Type == ReceiveType.ChannelMessage
            ? chatMessage.Data.Channel
            : ChatChannelServer;

        // Если канала ещё нет - инициализируем листом
        if (!this.channelsMessages.ContainsKey(channelName))
        {
            this.channelsMessages[channelName] = new List<ChatMessage>();
        }

        // Заполняем данные отправителя
        string name = "*";

        string battleTag = string.Empty;
        string clanName = string.Empty;
        int userLevel = 0;
        int clanId = 0;
        int vip = 1;

        // Если ник есть - извлекаем из него данные
        if (!string.IsNullOrEmpty(chatMessage.Data.Nick))
        {
            this.ExtractNameAndBattleTagFromNickname(chatMessage.Data.Nick, out name, out battleTag, out userLevel, out clanName, out clanId, out vip);
        }

        var chatUserInfo = new ChatMessage
        {
            userId = Mathf.Max(Tanks.TriHex.GetNumber(battleTag), 0),
            userName = name, 
            message = chatMessage.Data.Message, 
            level = userLevel,
            clanId = clanId, 
            clanName = clanName,
            stamp = Query.LocalTimeToServer(Utility.TimeUtility.GetMs()),
            vip = vip
        };

        // Добавляем сообщение в канал
        this.channelsMessages[channelName].Add(chatUserInfo);
        
        if (channelName == activeChannel && OnReceiveMessage != null)
            OnReceiveMessage(chatUserInfo);
    }

    /// <summary>
    /// Вызывается при получении личного сообщения.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="chatMessage">Сообщение.</param>
    private void OnQueryMessage(object sender, IrcEventArgs chatMessage)
    {
		// Если нет в личка то инициализируем новый лист
        if (!this.channelsMessages.ContainsKey(chatMessage.Data.Nick))
        {
            this.channelsMessages[chatMessage.Data.Nick] = new List<ChatMessage>();
        }

        string name, battleTag, clanName;
        int userLevel;
        int clanId, vip;

		// Продолжаем наполнение ChatUserInfo
        this.ExtractNameAndBattleTagFromNickname(chatMessage.Data.Nick, out name, out battleTag, out userLevel, out clanName, out clanId, out vip);

        var chatUserInfo = new ChatMessage
        {
            userId = Mathf.Max(Tanks.TriHex.GetNumber(battleTag), 0),
            userName = name,
            message = chatMessage.Data.Message,
            level = userLevel,
            clanId = clanId,
            clanName = clanName,
            stamp = Query.LocalTimeToServer(Utility.TimeUtility.GetMs()),
            vip = vip
        };

        // Завершаем наполнение ChatUserInfo
        this.channelsMessages[chatMessage.Data.Nick].Add(chatUserInfo);

        if (chatMessage.Data.Nick == ChatManager.Instance.activeChannel && OnReceiveMessage != null)
            OnReceiveMessage(chatUserInfo);
    }

    /// <summary>
    /// Вызывает событие при выходе из чата.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="partEventArgs">Аргументы.</param>
    private void OnIrcPart(object sender, PartEventArgs partEventArgs)
    {
        this.channelsMessages.Remove(partEventArgs.Channel);
        this.activeChannel = string.Empty;
    }
    
    /// <summary>
    /// Вывод сообщения об ошибке.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="errorEventArgs">Аргументы сообщения ошибки.</param>
    private void OnIrcError(object sender, ErrorEventArgs errorEventArgs)
    {
        Debug.LogError("ircClient:OnIrcError!" + errorEventArgs.ErrorMessage);
    }

    /// <summary>
    /// Срабатывает при входе на канал.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="joinEventArgs">Аргументы, содержащие название чата для подключения.</param>
    private void OnJoin(object sender, JoinEventArgs joinEventArgs)
    {
        // Если в словаре нет ключа - создаём его.
        if (!this.channelsMessages.ContainsKey(joinEventArgs.Channel))
        {
            this.channelsMessages[joinEventArgs.Channel] = new List<ChatMessage>();
        }
    }
    
    /// <summary>
    /// Происходит при ошибке подключения.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="eventArgs">Аргументы событий.</param>
    private void OnIrcConnectionError(object sender, EventArgs eventArgs)
    {
        this.isConnecting = false;
    }

    /// <summary>
    /// Происходит в случае ошибки автоподключения.
    /// </summary>
    /// <param name="sender">Чат.</param>
    /// <param name="autoConnectErrorEventArgs">Аргументы исключения.</param>
    private void OnIrcAutoConnectError(object sender, AutoConnectErrorEventArgs autoConnectErrorEventArgs)
    {
        this.isConnecting = false;
    }

    #endregion Обработчики событий от IrcClient

    #region Вспомогательные методы

    /// <summary>
    /// Извлекает имя, батл таг, уровень, и прочее.
    /// </summary>
    /// <param name="nick">Ник.</param>
    /// <param name="nameResult">Итоговое имя</param>
    /// <param name="battleTagResult">Тег бой</param>
    /// <param name="levelResult">Уровень</param>
    /// <param name="clanNameResult">Имя клана</param>
    /// <param name="clanId">Айди клана</param>
    /// <param name="vip">ВИП :)</param>
    private void ExtractNameAndBattleTagFromNickname(string nick, out string nameResult, out string battleTagResult, out int levelResult, out string clanNameResult, out int clanId, out int vip)
    {
        nameResult = nick;
        levelResult = clanId = 0;
        battleTagResult = clanNameResult = string.Empty;
        vip = 1;

        IrcUser ircUser = this.ircClient.GetIrcUser(nick);
        if (ircUser == null)
        {
            return;
        }

        nameResult = ircUser.Realname;

        string[] data = nick.Split('|');

        if (data.Length >= 5)
        {
            battleTagResult = data[0].StartsWith(NickNameSeparator) ? data[0].Substring(1) : data[0];
            int.TryParse(data[1], out levelResult);
            clanNameResult = data[2];
            int.TryParse(data[3], out clanId);
            int.TryParse(data[4], out vip);
        }

        if (nameResult == null)
        {
            nameResult = this.GetNameFromTag(battleTagResult);
        }
    }

    private string GetNameFromTag(string tag)
    {
        string result = string.Empty;
        if (namesDic.TryGetValue(tag, out result))
        {
            return result;
        }

        UserService.Instance.GetPlayerProfileById(
            Tanks.TriHex.GetNumber(tag), 
            null,
            profile =>
            {
                if (profile != null)
                {
                    if (!namesDic.ContainsKey(tag))
                        namesDic.Add(tag, profile.name);
                }
                    
            }    
            );
        return string.Empty;
    }

    /// <summary>
    /// Форматирование имени игрока.
    /// </summary>
    /// <param name="userLvl">Уровень.</param>
    /// <param name="battleTag">Battle Tag (Ид).</param>
    /// <param name="clanName">Клан имя.</param>
    /// <param name="clanId">Идентификатор клана.</param>
    /// <param name="vip">Vip or not.</param>
    private string FormatLoginName(int userLvl, string battleTag, string clanName, int clanId, int vip)
    {
        return string.Format("{0}{1}|{2}|{3}|{4}|{5}", NickNameSeparator, battleTag, userLvl, clanName, clanId, vip);
    }

    #endregion Вспомогательные методы

    #region ListConsumer

    public void Add(ChannelInfo entry)
    {
        Debug.Log(string.Format("Channel entry: {0}", entry.Channel));
    }

    public void Clear()
    {

    }

    public void Finished()
    {

    }
    #endregion ListConsumer

    private void OnApplicationQuit()
    {
        StartCoroutine(StopIrcClient());
    }

    private IEnumerator StopIrcClient()
    {
        if (this.ircClient == null || !this.ircClient.IsConnected)
            yield break;

        this.ircClient.Quit("Application close");
        yield return new WaitForSeconds(1f);
        try
        {
            this.isRunning = false;
            if (this.autoReconnectRoutine != null)
                StopCoroutine(this.autoReconnectRoutine);
            this.ircClient.Disconnect();
        }
        catch (Exception) {}
    }

    // Update is called once per frame
    private void Update()
    {
        if (this.ircClient != null && this.ircClient.IsConnected)
        {
            this.ircClient.ListenOnce(false);
        }

        if (!this.channelsMessages.ContainsKey(this.activeChannel))
        {
            this.channelsMessages[this.activeChannel] = new List<ChatMessage>();
        }
    }

    public bool IsBanned(Tanks.User user)
    {
        var banDuration = Query.ServerTimeToLocal(user.banEndTime) - Query.GetTimeNow();
        return banDuration > 0;
    }

    public static string GetGlobalChannel()
    {
        return ChatManager.ChatChannelGlobal + "_RU";
    }

    public static string GetSupportChannel()
    {
        List<string> localizations = new List<string>() { "RU" };
        var localization = localizations.Contains(Localization.language)? "_RU" : "_EN";
        return ChatManager.ChatChannelSupport + localization;
    }
}
