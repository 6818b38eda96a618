// Stand-in for the game server: answers the client's requests from an in-memory world and keeps voice files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

public class GameServer
{
    class Session
    {
        public int id;
        public TcpClient client;
        public StreamWriter writer;
        public long roleID;
    }

    // Leaves Ctrl+C and SIGTERM to the process instead of the web host.
    class NoSignalLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;
        public Task StopAsync(CancellationToken token) => Task.CompletedTask;
    }

    readonly int port;
    readonly int httpPort;
    readonly JsonData world;
    readonly object sync = new object();
    readonly List<Session> sessions = new List<Session>();
    readonly List<KeyValuePair<Session, string>> outbox = new List<KeyValuePair<Session, string>>();
    readonly Dictionary<string, byte[]> voices = new Dictionary<string, byte[]>();
    TcpListener listener;
    WebApplication web;
    int lastSessionID;
    int lastMsgID;

    public GameServer(int port, int httpPort, string worldPath)
    {
        this.port = port;
        this.httpPort = httpPort;
        world = JsonMapper.ToObject(File.ReadAllText(worldPath));
        lastMsgID = Each(world, "chats").Select(m => I(m, "msgID")).DefaultIfEmpty().Max();
    }

    public void Start()
    {
        WebApplicationBuilder builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, NoSignalLifetime>();
        builder.WebHost.ConfigureKestrel(options => options.Listen(IPAddress.Loopback, httpPort));
        web = builder.Build();
        web.Run(ServeHttp);
        web.StartAsync().GetAwaiter().GetResult();
        listener = new TcpListener(IPAddress.Loopback, port);
        listener.Start();
        new Thread(Accept) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener?.Stop();
        lock (sync)
        {
            sessions.ForEach(s => s.client.Close());
            sessions.Clear();
        }
        if (web != null)
        {
            web.StopAsync().GetAwaiter().GetResult();
            web.DisposeAsync().AsTask().GetAwaiter().GetResult();
            web = null;
        }
    }

    public void Push(string line)
    {
        line = line.Trim();
        int space = line.IndexOf(' ');
        JsonData data = null;
        try
        {
            data = space > 0 ? JsonMapper.ToObject(line.Substring(space + 1)) : null;
        }
        catch (Exception)
        {
        }
        if (data == null || !data.IsObject)
        {
            Console.WriteLine("ignored, not <NotiName> <json object>: " + line);
            return;
        }
        string name = line.Substring(0, space);
        lock (sync)
        {
            JsonData room = Get(data, "roomInfo");
            if (name == "RMSEnterRoomNoti" && room != null && room.IsObject)
            {
                JsonData rooms = Arr(world, "rooms");
                int i = IndexOf(rooms, r => L(r, "nRoomId") == L(room, "nRoomId"));
                if (i >= 0)
                {
                    RemoveAt(rooms, i);
                }
                rooms.Add(room);
            }
            if (name == "PDBMailUpdateNoti")
            {
                foreach (Session s in sessions.Where(LoggedIn))
                {
                    foreach (JsonData mail in Each(data, "arrMailList"))
                    {
                        JsonData kept = JsonMapper.ToObject(mail.ToJson());
                        kept["owner"] = s.roleID;
                        Arr(world, "mails").Add(kept);
                    }
                }
            }
            if (name == "PDBDeleteMailNoti")
            {
                DeleteMail(data);
            }
            if (name == "RLSSendStaminaNoti")
            {
                Arr(world, "gifts").Add(data);
            }
            if (!sessions.Any(LoggedIn))
            {
                Console.WriteLine(name + " not sent: nobody is logged in");
            }
            Notify(name, data, LoggedIn);
            Flush();
        }
    }

    void Accept()
    {
        while (true)
        {
            Session s = new Session();
            try
            {
                s.client = listener.AcceptTcpClient();
            }
            catch (Exception)
            {
                return;
            }
            s.writer = new StreamWriter(s.client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
            lock (sync)
            {
                s.id = ++lastSessionID;
                sessions.Add(s);
            }
            Console.WriteLine(Who(s) + " connected");
            new Thread(() => Serve(s)) { IsBackground = true }.Start();
        }
    }

    void Serve(Session s)
    {
        try
        {
            StreamReader reader = new StreamReader(s.client.GetStream(), new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                Handle(s, line);
            }
        }
        catch (Exception)
        {
        }
        lock (sync)
        {
            sessions.Remove(s);
        }
        s.client.Close();
        Console.WriteLine(Who(s) + " disconnected");
    }

    static string Who(Session s) => "#" + s.id + (s.roleID != 0 ? " role " + s.roleID : "");

    static bool LoggedIn(Session s) => s.roleID != 0;

    void Handle(Session s, string line)
    {
        lock (sync)
        {
            JsonData req;
            try
            {
                req = JsonMapper.ToObject(line);
            }
            catch (Exception e)
            {
                Console.WriteLine(Who(s) + " sent a line that is not JSON (" + e.Message + "): " + line);
                return;
            }
            string name = S(req, "name") ?? "";
            JsonData data = Get(req, "data") ?? Obj();
            Console.WriteLine(Who(s) + " <- " + name + " " + data.ToJson());
            JsonData resp;
            try
            {
                resp = Dispatch(s, name, data);
            }
            catch (Exception e)
            {
                Console.WriteLine(name + " failed: " + e.Message);
                outbox.Clear();
                resp = Err(1);
            }
            string respName = (name.EndsWith("Req") ? name.Substring(0, name.Length - 3) : name) + "Resp";
            Write(s, Obj("name", respName, "seq", I(req, "seq"), "data", resp).ToJson());
            Flush();
        }
    }

    void Notify(string name, JsonData data, Func<Session, bool> to)
    {
        string line = Obj("name", name, "seq", 0, "data", data).ToJson();
        foreach (Session s in sessions.Where(to))
        {
            outbox.Add(new KeyValuePair<Session, string>(s, line));
            Console.WriteLine(Who(s) + " -> " + name);
        }
    }

    void Flush()
    {
        outbox.ForEach(item => Write(item.Key, item.Value));
        outbox.Clear();
    }

    static void Write(Session s, string line)
    {
        try
        {
            s.writer.Write(line + "\n");
        }
        catch (Exception)
        {
        }
    }

    JsonData Dispatch(Session s, string name, JsonData d) => name switch
    {
        "PDBRoleLoginReq" => Login(s, d),
        "PDBGetRoleInfoReq" => Role(L(d, "nRoleID")) is JsonData role ? Obj("nErrorCode", 0, "stPublicInfo", role["info"]) : Err(1),
        "CHSGetMsgReq" => GetMsg(d),
        "CHSReadMsgReq" => ReadMsg(d),
        "CHSMultiCastChatReq" => Arr(d, "destRoleIDList").Count > 0 ? PrivateChat(d) : MultiCast(d),
        "CHSCenterMultiCastChatReq" => PrivateChat(d),
        "CHSBroadCastChatReq" or "CHSCenterBroadCastChatReq" => BroadCast(d),
        "PDBGetMailListReq" => GetMailList(d),
        "PDBGetMailDetailReq" => GetMailDetail(d),
        "PDBDeleteMailReq" => DeleteMail(d),
        "PDBReceiveMailReq" => ReceiveMail(d),
        "RLSGetStaminaRecordReq" => GetStaminaRecord(s, d),
        "RLSSendStaminaReq" => SendStamina(d),
        "RLSReceiveStaminaReq" => ReceiveStamina(s, d),
        "GLSGetGuildListReq" => GetGuildList(d),
        "GLSSearchGuildReq" => Obj("arrGuild", ToArr(RankedGuilds().Where(g => L(g, "nGuildID") == L(d, "nGuildID")))),
        "GLSApplyGuildReq" => Err(ApplyGuild(L(d, "nRoleID"), L(d, "nGuildID"))),
        "GLSAutoApplyGuildReq" => AutoApplyGuild(d),
        "RMSKickPlayerReq" => LeaveRoom(d, false),
        "RMSExitRoomReq" => LeaveRoom(d, true),
        "PDBAchievementInfoReq" => Obj("nErrorCode", 0, "arrFinishedID", Arr(Role(L(d, "nRoleID")), "achievements")),
        _ => Err(0),
    };

    JsonData Login(Session s, JsonData d)
    {
        string account = S(d, "account") ?? "";
        JsonData accounts = Get(world, "accounts");
        JsonData role = accounts != null && accounts.ContainsKey(account) ? Role(Num(accounts[account])) : null;
        if (role == null)
        {
            return Err(1);
        }
        s.roleID = L(role["info"], "RoleID");
        return Obj("nErrorCode", 0, "stPublicInfo", role["info"], "arrItem", Arr(role, "bag"), "arrFriend", Arr(role, "friends"),
            "arrBlackList", Arr(role, "blacklist"), "nServerTime", Now(),
            "nGuideType", I(role, "guideType"), "nGuideStep", I(role, "guideStep"));
    }

    JsonData GetMsg(JsonData d)
    {
        long roleID = L(d, "roleID");
        List<JsonData> found = Each(world, "chats").Where(m => I(d, "ways") == 0
                ? L(m, "recverID") == roleID && !B(m, "read")
                : Between(m, roleID, L(d, "chatID")) && I(m, "msgID") < I(d, "timestamp"))
            .OrderBy(m => I(m, "msgID")).ToList();
        if (I(d, "ways") == 1)
        {
            found = found.Skip(found.Count - 10).ToList();
        }
        IEnumerable<JsonData> list = found.GroupBy(m => L(m, "senderID") == roleID ? L(m, "recverID") : L(m, "senderID"))
            .Select(g => Obj("roleInfo", ChatRole(g.Key), "chatMsgList", ToArr(g.Select(m => Copy(m, "read")))));
        return Obj("ways", I(d, "ways"), "chatMsgInfoList", ToArr(list));
    }

    JsonData ReadMsg(JsonData d)
    {
        long roleID = L(d, "roleID");
        long chatID = L(d, "chatID");
        JsonData chats = Arr(world, "chats");
        for (int i = chats.Count - 1; i >= 0; i--)
        {
            if (I(d, "ways") == 1 && Between(chats[i], roleID, chatID))
            {
                RemoveAt(chats, i);
            }
            else if (L(chats[i], "recverID") == roleID && (chatID == 0 || L(chats[i], "senderID") == chatID))
            {
                chats[i]["read"] = true;
            }
        }
        return Obj("chatID", chatID);
    }

    static bool Between(JsonData m, long a, long b)
    {
        long from = L(m, "senderID");
        long to = L(m, "recverID");
        return from == a && to == b || from == b && to == a;
    }

    JsonData MultiCast(JsonData d)
    {
        Notify("CHSChatNoti", ChatNoti(d, I(d, "multiType"), null, Now(), 0), LoggedIn);
        return Err(0);
    }

    JsonData PrivateChat(JsonData d)
    {
        long src = L(d, "roleID");
        List<long> dests = Arr(d, "destRoleIDList").Cast<JsonData>().Select(Num).ToList();
        if (dests.Any(id => Role(id) == null))
        {
            return Err(1);
        }
        foreach (long dst in dests)
        {
            lastMsgID = Math.Max(Now(), lastMsgID + 1);
            Arr(world, "chats").Add(Obj("msgID", lastMsgID, "senderID", src, "recverID", dst, "style", I(d, "chatSytle"),
                "content", S(d, "content"), "read", false));
            JsonData noti = ChatNoti(d, I(d, "multiType"), ChatRole(dst), lastMsgID, 0);
            Notify("CHSChatNoti", noti, s => LoggedIn(s) && (s.roleID == src || s.roleID == dst));
        }
        return Err(0);
    }

    JsonData BroadCast(JsonData d)
    {
        int card = I(d, "speakerCardID");
        JsonData bag = Arr(Role(L(d, "roleID")), "bag");
        if (IndexOf(bag, item => I(item, "nItemID") == card && I(item, "nCount") > 0) < 0)
        {
            return Err(1);
        }
        AddItem(bag, card, -1);
        NotifyBag(L(d, "roleID"), bag, new[] { card });
        Notify("CHSChatNoti", ChatNoti(d, I(d, "broadType"), null, Now(), card), LoggedIn);
        return Err(0);
    }

    JsonData ChatNoti(JsonData d, int chatType, JsonData dst, int timestamp, int card)
    {
        return Obj("chatType", chatType, "chatSytle", I(d, "chatSytle"), "content", S(d, "content"),
            "srcRoleInfo", ChatRole(L(d, "roleID")), "dstRoleInfo", dst, "timestamp", timestamp, "speakerCardID", card);
    }

    JsonData ChatRole(long roleID)
    {
        JsonData info = Get(Role(roleID), "info");
        return Obj("roleID", roleID, "rolename", S(info, "Nick"), "nameRGB", I(info, "RoleNameColor"), "vipLevel", I(info, "VipLevel"),
            "zoneid", 1, "roleType", 0);
    }

    List<JsonData> Mails(JsonData d, long mailID)
    {
        return Each(world, "mails").Where(m => L(m, "owner") == L(d, "nRoleID") && (mailID == 0 || L(m, "nMailID") == mailID))
            .ToList();
    }

    JsonData GetMailList(JsonData d)
    {
        HashSet<long> known = new HashSet<long>(Arr(d, "arrMailID").Cast<JsonData>().Select(Num));
        IEnumerable<JsonData> list = Mails(d, 0).Where(m => !known.Contains(L(m, "nMailID"))).Select(m => Copy(m, "owner"));
        return Obj("nErrorCode", 0, "arrMailList", ToArr(list));
    }

    JsonData GetMailDetail(JsonData d)
    {
        JsonData mail = L(d, "nMailID") == 0 ? null : Mails(d, L(d, "nMailID")).FirstOrDefault();
        if (mail == null)
        {
            return Err(1);
        }
        mail["bBeRead"] = true;
        return Obj("nErrorCode", 0, "stMailDetail", Copy(mail, "owner"));
    }

    JsonData DeleteMail(JsonData d)
    {
        JsonData mails = Arr(world, "mails");
        int i = IndexOf(mails, m => L(m, "owner") == L(d, "nRoleID") && L(m, "nMailID") == L(d, "nMailID"));
        if (i >= 0)
        {
            RemoveAt(mails, i);
        }
        return Obj("arrSuccMailID", ToArr(i >= 0 ? new[] { new JsonData(L(d, "nMailID")) } : new JsonData[0]));
    }

    JsonData ReceiveMail(JsonData d)
    {
        List<JsonData> mails = Mails(d, L(d, "nMailID"));
        JsonData role = Role(L(d, "nRoleID"));
        JsonData bag = Arr(role, "bag");
        JsonData done = ToArr(new JsonData[0]);
        List<int> changed = new List<int>();
        int code = 0;
        if (mails.Count == 0 && L(d, "nMailID") != 0)
        {
            return Err(1);
        }
        foreach (JsonData mail in mails)
        {
            IEnumerable<int> ids = Each(role, "bag").Concat(Each(mail, "arrItemBase")).Select(item => I(item, "nItemID"));
            if (ids.Distinct().Count() > I(role, "bagSize"))
            {
                code = 1;
                break;
            }
            foreach (JsonData item in Each(mail, "arrItemBase"))
            {
                AddItem(bag, I(item, "nItemID"), I(item, "nCount"));
                changed.Add(I(item, "nItemID"));
            }
            mail["arrItemBase"] = ToArr(new JsonData[0]);
            mail["bBeRead"] = true;
            done.Add(L(mail, "nMailID"));
        }
        NotifyBag(L(d, "nRoleID"), bag, changed);
        return Obj("nErrorCode", code, "arrSuccMailID", done);
    }

    // Tells the role's client the new counts of the items that changed in its bag (0: gone).
    void NotifyBag(long roleID, JsonData bag, IEnumerable<int> itemIDs)
    {
        List<JsonData> items = itemIDs.Distinct().Select(id => Obj("nItemID", id,
            "nCount", bag.Cast<JsonData>().Where(item => I(item, "nItemID") == id).Sum(item => I(item, "nCount")))).ToList();
        if (items.Count > 0)
        {
            Notify("PDBUpdateItemNoti", Obj("arrItem", ToArr(items)), s => s.roleID == roleID);
        }
    }

    static void AddItem(JsonData bag, int itemID, int count)
    {
        int i = IndexOf(bag, item => I(item, "nItemID") == itemID);
        if (i < 0)
        {
            bag.Add(Obj("nItemID", itemID, "nCount", count));
        }
        else if (I(bag[i], "nCount") + count > 0)
        {
            bag[i]["nCount"] = I(bag[i], "nCount") + count;
        }
        else
        {
            RemoveAt(bag, i);
        }
    }

    JsonData GetStaminaRecord(Session s, JsonData d)
    {
        JsonData role = Role(L(d, "roleID"));
        foreach (JsonData gift in Each(world, "gifts").Where(g => L(g, "roleID") == L(d, "roleID")))
        {
            Notify("RLSSendStaminaNoti", gift, x => x == s);
        }
        return Obj("friendID", Arr(role, "sentTo"), "nRemainReceiveCnt", I(role, "receiveCnt"), "nRemainSendCnt", I(role, "sendCnt"));
    }

    JsonData SendStamina(JsonData d)
    {
        long friendID = L(d, "friendID");
        JsonData role = Role(L(d, "roleID"));
        if (I(role, "sendCnt") <= 0 || Each(role, "sentTo").Any(id => Num(id) == friendID))
        {
            return Err(1);
        }
        role["sendCnt"] = I(role, "sendCnt") - 1;
        Arr(role, "sentTo").Add(friendID);
        JsonData gift = Obj("roleID", friendID, "friendID", L(d, "roleID"), "staminaCount", I(world, "staminaPerGift"));
        Arr(world, "gifts").Add(gift);
        Notify("RLSSendStaminaNoti", gift, s => s.roleID == friendID);
        return Err(0);
    }

    JsonData ReceiveStamina(Session s, JsonData d)
    {
        JsonData role = Role(s.roleID);
        JsonData gifts = Arr(world, "gifts");
        int i = IndexOf(gifts, g => L(g, "roleID") == s.roleID && L(g, "friendID") == L(d, "senderID"));
        if (I(role, "receiveCnt") <= 0 || i < 0)
        {
            return Err(1);
        }
        role["receiveCnt"] = I(role, "receiveCnt") - 1;
        role["stamina"] = I(role, "stamina") + I(gifts[i], "staminaCount");
        RemoveAt(gifts, i);
        return Err(0);
    }

    List<JsonData> RankedGuilds()
    {
        List<JsonData> ranked = Each(world, "guilds").OrderByDescending(g => I(g, "nLevel"))
            .Select(g => Copy(g, "applicants")).ToList();
        for (int i = 0; i < ranked.Count; i++)
        {
            ranked[i]["nRank"] = i;
        }
        return ranked;
    }

    JsonData GetGuildList(JsonData d)
    {
        int size = I(world, "guildPageSize") > 0 ? I(world, "guildPageSize") : 5;
        List<JsonData> ranked = RankedGuilds();
        return Obj("nErrorCode", 0, "nTotal", ranked.Count, "arrGuild", ToArr(ranked.Skip(I(d, "nPage") * size).Take(size)));
    }

    int ApplyGuild(long roleID, long guildID)
    {
        JsonData guild = Each(world, "guilds").FirstOrDefault(g => L(g, "nGuildID") == guildID);
        if (guild == null)
        {
            return 1;
        }
        if (I(guild, "nMemberCount") >= I(guild, "nMaxMember"))
        {
            return 2;
        }
        if (Each(guild, "applicants").Any(id => Num(id) == roleID))
        {
            return 3;
        }
        Arr(guild, "applicants").Add(roleID);
        return 0;
    }

    JsonData AutoApplyGuild(JsonData d)
    {
        JsonData guild = RankedGuilds().FirstOrDefault(g => ApplyGuild(L(d, "nRoleID"), L(g, "nGuildID")) == 0);
        return guild == null ? Err(1) : Obj("nErrorCode", 0, "nGuildID", L(guild, "nGuildID"));
    }

    JsonData LeaveRoom(JsonData d, bool dropEmpty)
    {
        JsonData rooms = Arr(world, "rooms");
        int r = IndexOf(rooms, room => L(room, "nRoomId") == L(d, "nRoomId"));
        JsonData players = Arr(r >= 0 ? rooms[r] : null, "nRoomPlayers");
        int i = IndexOf(players, p => L(Get(p, "generalInfo"), "nRoleID") == L(d, "nRoleID"));
        if (i < 0)
        {
            return Err(1);
        }
        RemoveAt(players, i);
        if (dropEmpty && players.Count == 0)
        {
            RemoveAt(rooms, r);
        }
        return Err(0);
    }

    JsonData Role(long roleID) => Each(world, "roles").FirstOrDefault(r => L(Get(r, "info"), "RoleID") == roleID);

    async Task ServeHttp(HttpContext context)
    {
        HttpRequest request = context.Request;
        string path = request.Path.Value ?? "";
        byte[] bytes = null;
        if (HttpMethods.IsPost(request.Method) && path == "/record/upload")
        {
            IFormFile file = request.HasFormContentType ? (await request.ReadFormAsync()).Files.GetFile("file") : null;
            string answer = "{\"success\":1,\"msg\":\"no file\"}";
            if (file != null)
            {
                MemoryStream stream = new MemoryStream();
                await file.CopyToAsync(stream);
                string id = Guid.NewGuid().ToString("N");
                lock (sync)
                {
                    voices[id] = stream.ToArray();
                }
                answer = "{\"success\":0,\"msg\":\"" + id + "\"}";
            }
            Console.WriteLine("http upload of " + (file?.Length ?? 0) + " bytes -> " + answer);
            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(answer);
            return;
        }
        if (HttpMethods.IsGet(request.Method) && path.StartsWith("/record/"))
        {
            lock (sync)
            {
                voices.TryGetValue(path.Substring("/record/".Length), out bytes);
            }
        }
        Console.WriteLine("http " + request.Method + " " + path + " -> " + (bytes == null ? "404" : bytes.Length + " bytes"));
        if (bytes == null)
        {
            context.Response.StatusCode = 404;
            return;
        }
        context.Response.ContentType = "application/octet-stream";
        await context.Response.Body.WriteAsync(bytes);
    }

    static int Now() => (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    static JsonData Get(JsonData d, string key) => d != null && d.IsObject && d.ContainsKey(key) ? d[key] : null;

    static long Num(JsonData v) => v != null && (v.IsInt || v.IsLong) ? (long)v : 0;

    static long L(JsonData d, string key) => Num(Get(d, key));

    static int I(JsonData d, string key) => (int)Num(Get(d, key));

    static string S(JsonData d, string key) => Get(d, key) is JsonData v && v.IsString ? (string)v : null;

    static bool B(JsonData d, string key) => Get(d, key) is JsonData v && v.IsBoolean && (bool)v;

    static JsonData Err(int code) => Obj("nErrorCode", code);

    static IEnumerable<JsonData> Each(JsonData d, string key) => Arr(d, key).Cast<JsonData>();

    static void RemoveAt(JsonData array, int i) => ((IList)array).RemoveAt(i);

    static JsonData Arr(JsonData d, string key)
    {
        JsonData v = Get(d, key);
        if (v == null || !v.IsArray)
        {
            v = ToArr(new JsonData[0]);
            if (d != null && d.IsObject)
            {
                d[key] = v;
            }
        }
        return v;
    }

    static int IndexOf(JsonData array, Func<JsonData, bool> match)
    {
        for (int i = 0; i < array.Count; i++)
        {
            if (match(array[i]))
            {
                return i;
            }
        }
        return -1;
    }

    static JsonData ToArr(IEnumerable<JsonData> items)
    {
        JsonData array = new JsonData();
        array.SetJsonType(JsonType.Array);
        foreach (JsonData item in items)
        {
            array.Add(item);
        }
        return array;
    }

    static JsonData Obj(params object[] pairs)
    {
        JsonData d = new JsonData();
        d.SetJsonType(JsonType.Object);
        for (int i = 0; i + 1 < pairs.Length; i += 2)
        {
            d[(string)pairs[i]] = pairs[i + 1] == null ? null : pairs[i + 1] as JsonData ?? new JsonData(pairs[i + 1]);
        }
        return d;
    }

    static JsonData Copy(JsonData d, string without)
    {
        JsonData copy = Obj();
        foreach (string key in d.Keys.Where(k => k != without))
        {
            copy[key] = d[key];
        }
        return copy;
    }
}
