/*
 * Wraps the game service's HTTP endpoints as static methods: each one builds a parameter string,
 * sends it, and reads the XML reply forward-only with an XmlReader. Every method installs the
 * certificate callback first. It then sends the request either directly through .NET or through
 * _UWWW_.instance.uwpHandle when that handle is set, and scans elements until a known success
 * element or an err element appears. Failures become return values rather than exceptions: many
 * calls return 0 or null and write a reason to a ref retErr (the server's err number, -1 for an
 * exception, -2 for an unexpected reply, -3 for a reply with neither element). State shared across
 * calls is the URL fields, the process-wide certificate callback, the server time passed to
 * NorvefenSystem, and the _Omis_ object handed to FindOmis and CreateAndEnterScene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using System.Text;
using System.IO;
/// <summary>
/// Holds no instance state and has only static members. Each method creates, reads and disposes its
/// own reader, so calls do not depend on one another except through the _Omis_ object, the server
/// time and the process-wide callback.
/// </summary>
class _webapi_
{
    /// <summary>
    /// Used only to build the default APIHOST; a host taken from the environment variable must
    /// carry its own scheme, because this constant is not added to it.
    /// </summary>
    private const string APIPROTOCOL                = "https";              // APIサーバのプロトコル
    /// <summary>
    /// Static readonly fields are set once, when the type is first used, so changing the
    /// environment variable afterwards does not move any URL below. When the variable is unset, the
    /// ?? falls back to the built-in host. The value should not end with a slash, because every
    /// path below already starts with one.
    /// </summary>
    private static readonly string APIHOST = Environment.GetEnvironmentVariable("NORVEFEN_API") ?? APIPROTOCOL + "://api.gameservice.example";

    /// <summary>
    /// Each endpoint is APIHOST plus a fixed path, joined at type initialization, so all of them
    /// follow an overridden APIHOST together. GET calls append '?' and their parameters to these
    /// strings; POST calls use them unchanged and put the parameters in the body.
    /// </summary>
    private static readonly string URLGETOMIS                 = APIHOST + "/001-getomis2.asp";
    private static readonly string URLSTATECHANGELOG          = APIHOST + "/003-writestatechangelog.asp";
    private static readonly string URLCREATEANDENTERSCENE     = APIHOST + "/011-createandenterscene.asp";
    private static readonly string URLGETDEFAULTCHANNEL       = APIHOST + "/002-getdefaultchannel.asp";
    private static readonly string URLAUTOMATCHSCENE          = APIHOST + "/016-automatchscene.asp";
    private static readonly string URLLEAVESCENE              = APIHOST + "/012-leavescene.asp";
    private static readonly string URLSETPLAYERSTATUS         = APIHOST + "/006-setplayerstatus.asp";
    private static readonly string URLFINDPLAYERLIST          = APIHOST + "/007-findplayerslist.asp";
    /// <summary>
    /// Used by GetSceneInstance to list the copies of a scene; the field name and the path are
    /// spelled differently, so search by the field when tracing callers.
    /// </summary>
    private static readonly string URLEMUNSCENECOPIES         = APIHOST + "/014-enumscenedynamic.asp";
    private static readonly string URLSETSCENEPROPERTY        = APIHOST + "/015-setscenepropertydynamic.asp";
    /// <summary>
    /// Used by GetSceneCreatorInfo; the path is spelled differently from the field name and must
    /// stay exactly as the server expects.
    /// </summary>
    private static readonly string URLGETCREATORINFO          = APIHOST + "/013-getcreaterinfo.asp";

    /// <summary>
    /// Item endpoints: status listing and attribute update are POSTed, while add, delete and count
    /// are GETs; GetItemClass reads URLGETITEMDETAIL, and both attribute readers share
    /// URLGETPLAYERITEMATTRVALUE.
    /// </summary>
    private static readonly string URLGETPLAYERITEMSTATUS     = APIHOST + "/031-getplayeritemstatus.asp";
    private static readonly string URLSETPLAYERITEMSTATUS     = APIHOST + "/032-setplayeritemstatus.asp";
    private static readonly string URLADDPLAYERITEM           = APIHOST + "/033-addplayeritem.asp";
    private static readonly string URLGETITEMDETAIL           = APIHOST + "/034-getitemdetail.asp";
    private static readonly string URLDELETEPLAYERITEM        = APIHOST + "/035-deleteplayeritem.asp";
    private static readonly string URLGETPLAYERITEMATTRVALUE  = APIHOST + "/036-getplayeritemattrvalue.asp";
    private static readonly string URLGETPLAYERITEMNUM        = APIHOST + "/039-getplayeritemnum.asp";
    /// <summary>
    /// Used by ResetMallItemStatus, ChangeMallItemStatus and SetItemClassAttribute respectively;
    /// the first two are GETs, the last is a POST.
    /// </summary>
    private static readonly string URLRESETPLAYERMALLITEMSTATUS   = APIHOST + "/301-resetplayermallitemstatus.asp";
    private static readonly string URLCHANGEPLAYERMALLITEMSTATUS  = APIHOST + "/302-changeplayermallitemstatus.asp";
    private static readonly string URLSETITEMCLASSATTRVALUE       = APIHOST + "/303-setitemclassattrvalue.asp";

    /// <summary>
    /// Score endpoints: CommitLeaderBoard and RecordPlayerScore send scores, GetPlayerScore and
    /// GetLeaderBoard read lists, all through GET.
    /// </summary>
    private static readonly string URLSENDGAMESCORE           = APIHOST + "/041-sendgamescore.asp";
    private static readonly string URLRECORDPLAYERSCORE       = APIHOST + "/043-sendplayerscore.asp";
    private static readonly string URLGETPLAYERSCORE          = APIHOST + "/044-getplayerscorelist.asp";
    private static readonly string URLGAMELEADERBOARD         = APIHOST + "/042-gameleaderboard.asp";

    /// <summary>
    /// GetMallURL reads the redirect endpoint, and CommitInAppPurchase and CommitInAppBilling post
    /// receipts to the two transaction endpoints.
    /// </summary>
    private static readonly string URLAUTOSIGNINREDIRECT      = APIHOST + "/037-autosigninredirect.asp";
    private static readonly string URLINAPPPURCHASECONFIRM    = APIHOST + "/051-appletransaction.asp";
    private static readonly string URLINAPPBILLINGCONFIRM     = APIHOST + "/052-googleplaytransaction.asp";

    private static readonly string URLGETPLAYERRANK           = APIHOST + "/045-getplayerrank.asp";

    /// <summary>
    /// Account endpoints used by NewUser, GetNewUser, UpgradeUser and the two nickname calls;
    /// registration and account requests send no session fields.
    /// </summary>
    private static readonly string URLNEWUSER                 = APIHOST + "/004-playerregister.asp";
    private static readonly string URLGETNEWUSER              = APIHOST + "/008-requestaccount.asp";
    private static readonly string URLUPGRADEUSER             = APIHOST + "/009-updateaccount.asp";
    private static readonly string URLSETPLAYERNICKNAME       = APIHOST + "/101-setplayernickname.asp";
    private static readonly string URLGETPLAYERNICKNAME       = APIHOST + "/102-getplayernickname.asp";

    /// <summary>
    /// Assigned to ServicePointManager.ServerCertificateValidationCallback before every request.
    /// That property is process-wide, so the rule applies to every HTTPS connection made through
    /// ServicePointManager in the process, not only to this class. The method returns true only
    /// when SslPolicyErrors is None, so a name mismatch, a chain error or an absent certificate
    /// fails the request with an exception, which each caller's catch turns into its failure code.
    /// </summary>
    public static bool AcceptAllCertifications( object sender, System.Security.Cryptography.X509Certificates.X509Certificate certification, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors ){
        return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
    }

    // OMIS情報取得

    internal static int FindOmis( _Omis_ omis )
    {
        // Caches the lookup: once a connect element has filled omis, later calls return 0 at once
        // without a request. No method in this class clears omisFound, so a new fetch needs
        // omisFound to be reset elsewhere.
        if (omis.omisFound) return 0;
        try
        {
            // Assigning the callback on each call puts it in place for this request even if other
            // code changed the process-wide setting since the last call.
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            // IgnoreWhitespace drops whitespace-only text nodes, so each Read moves between markup
            // nodes instead of stopping on indentation.
            XmlReaderSettings settings = new XmlReaderSettings();
            // XmlReader.Create(string, settings) treats its string as a URI and opens it through
            // this resolver, which is how the direct branch performs the HTTP GET.
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            // There are two transports. With no uwpHandle, the reader downloads the URL itself.
            // Otherwise wwwRequestBytes returns the whole body, which is wrapped in a MemoryStream
            // so that both branches yield the same kind of reader and share the parsing below.
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(URLGETOMIS, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( URLGETOMIS );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while (reader.Read()) {
                // Only the first connect or err element matters, and returning from inside the
                // loop also disposes the reader through the using. No NodeType test is needed,
                // because either name returns at its start tag before its end tag is reached.
                if (reader.Name == "connect")
                {
                    // Every attribute except ip must be present and numeric. int.Parse throws on a
                    // null or non-numeric value, the catch returns 2 and omisFound stays false,
                    // but fields assigned before the failing parse keep their new values. For
                    // example, a missing port2 still leaves omisSrv, omisSno, omisIP and
                    // omisPort[0] updated.
                    omis.omisSrv    = int.Parse(reader.GetAttribute("srv"));
                    omis.omisSno    = int.Parse(reader.GetAttribute("sno"));
                    omis.omisIP     = reader.GetAttribute("ip");
                    // omisPort must already exist with at least three slots; port, port2 and port3
                    // fill indexes 0, 1 and 2.
                    omis.omisPort[0]  = int.Parse(reader.GetAttribute("port"));
                    omis.omisPort[1]  = int.Parse(reader.GetAttribute("port2"));
                    omis.omisPort[2]  = int.Parse(reader.GetAttribute("port3"));
                    // Set only after every parse has succeeded, so a true flag means the whole
                    // record was read; the early return at the top relies on this.
                    omis.omisFound  = true;
                    return 0;
                }
                if (reader.Name == "err") {
                    // Server error numbers are offset by 10000 to keep them apart from the local
                    // codes 0 (found), 1 (no connect or err element) and 2 (any exception); for
                    // example, no=5 returns 10005.
                    int reason = int.Parse(reader.GetAttribute("no"));
                    return reason+10000;
                }
            }
            return 1;
        }    
        catch (Exception)
        {
            return 2;
        }
    }

    // シーン作成受付

    internal static int CreateAndEnterScene( _Omis_ omis, System.Object scene, NetworkStream omisStream, string gguid, string sguid, string srv, string ssn, string ak, bool isLocked, int sid )
    {
        string strLocked;
        // A locked scene adds status=1; an unlocked scene sends no status parameter at all.
        if( isLocked ){ strLocked = "&status=1"; }else{ strLocked = ""; }
        // gguid and sguid are escaped, but srv, ssn and ak are appended as given, so callers must
        // pass text that is already valid in a query string. This line runs before the try, so a
        // null gguid or sguid makes Uri.EscapeDataString throw to the caller instead of returning
        // 0. av comes from PseudoMd5, which takes no request-specific input.
        string uriString = URLCREATEANDENTERSCENE + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid) + strLocked + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        // A sid of 0 leaves the parameter out; any other value is sent as its decimal text.
        if (sid!=0) uriString += "&sid=" + sid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            int resSid = 0;
            using (reader)
            while(reader.Read())
            {
                // 受け付けた情報
                if ((reader.Name == "scene") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Convert.ToInt32 returns 0 for a null attribute instead of throwing, so a
                    // scene element without sid is registered and subscribed under 0, and 0 is
                    // returned.
                    resSid = Convert.ToInt32(reader.GetAttribute("sid"));
                    // The scene object is added to omis.regWaitFeedbackList under the
                    // server-assigned sid before the channel subscription. Both steps run only
                    // after the server has accepted the request, so a failed HTTP call leaves
                    // neither behind. An exception from either step reaches the catch and returns
                    // 0, even though the server has already created the scene.
                    omis.regWaitFeedbackList.AddNode(resSid, scene, false);
                    _OmisChannel_.SubscribeChannel(omisStream, resSid);
                    return resSid;
                }

                // エラーメッセージ
                if( (reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    _ = int.Parse(reader.GetAttribute("no"));
                    switch(reader.ReadString())
                    {
                        default:
                            break;
                    }
                    return 0;
                }
            }
            // The return value is the only result: 0 covers an err element, a reply without a
            // scene element and any exception alike, and only a nonzero sid means success.
            return 0;
        }    
        catch (Exception)
        {
            return 0;
        }
    }

    // デフォルトSceneチャンネル割り当て要求（メインルームSID取得

    internal static int GetDefaultChannel( NetworkStream omisStream, string gguid, string srv, string ssn, string ak )
    {
        // Same query layout as CreateAndEnterScene without sguid or a scene object; srv, ssn and
        // ak are again appended unescaped.
        string uriString = URLGETDEFAULTCHANNEL + "?gguid=" + Uri.EscapeDataString(gguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            int resSid = 0;
            using (reader)
            while(reader.Read())
            {
                // 受け付けた情報
                if ((reader.Name == "channel") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The poid attribute of the first channel element is returned as the sid. A
                    // missing poid gives 0 through Convert.ToInt32, the same value returned for an
                    // err element, an empty reply or an exception.
                    resSid = Convert.ToInt32(reader.GetAttribute("poid"));
                    return resSid;
                }

                // エラーメッセージ
                if( (reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return 0;
                }
            }
            return 0;
        }    
        catch (Exception)
        {
            return 0;
        }
    }

    // シーンに自動マッチング

    internal static int AutoMatchScene( NetworkStream omisStream, string gguid, string sguid, int strategy, string srv, string ssn, string ak)
    {
        // strategy goes out as its decimal text. Unlike CreateAndEnterScene, this method neither
        // registers the matched scene with an _Omis_ nor subscribes a channel.
        string uriString = URLAUTOMATCHSCENE + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid)  + "&strategy=" + strategy.ToString() + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            int resSid = 0;
            using (reader)
            while(reader.Read())
            {
                // 受け付けた情報
                if((reader.Name == "scene") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Returns the sid of the first scene element; 0 comes back for an err element,
                    // a reply with neither element, or any exception.
                    resSid = Convert.ToInt32(reader.GetAttribute("sid"));
                    return resSid;
                }

                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    _ = int.Parse(reader.GetAttribute("no"));
                    switch(reader.ReadString())
                    {
                        default:
                            break;
                    }
                    return 0;
                }
            }
            return 0;
        }    
        catch (Exception)
        {
            return 0;
        }
    }

    // シーン離脱要求

    internal static int LeaveScene( NetworkStream omisStream, string gguid, int sid, string srv, string ssn, string ak )
    {
        try
        {
            // The channel is dropped first, and any error is swallowed so the server-side leave is
            // still sent when the channel is already gone or the stream is broken.
            _OmisChannel_.UnsubscribeChannel(omisStream, sid);
        }
        catch (System.Exception){}
        // シーン離脱処理
        string uriString = URLLEAVESCENE + "?gguid=" + Uri.EscapeDataString(gguid) + "&sid=" + sid + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // レスポンスメッセージ
                if((reader.Name == "scene") && (reader.NodeType == XmlNodeType.Element))
                {
                    // A scene element counts only when its sid matches the one being left. A
                    // mismatched element is skipped and reading continues, so a reply with only
                    // other sids ends at -3.
                    if (int.Parse(reader.GetAttribute("sid")) == sid) return 0;
                }

                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The server's error number is returned as is, so 0 means the leave was
                    // confirmed. -3 means neither a matching scene nor an err element arrived, and
                    // -1 means an exception, including a non-numeric sid in the reply.
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }

    // プレイヤーパラメータ更新命令

    internal static int SetPlayerStatus( string gguid, string sguid, string srv, string ssn, string ak, string param, ref int retErr )
    {
        // param is inserted after an ampersand without escaping, so it must already be one or more
        // encoded name=value pairs joined by '&', such as "a=1&b=2".
        string uriString = URLSETPLAYERSTATUS + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid) + "&" + param + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // A player element whose response is not OK does not end the call. Reading
                    // continues and, unless an err element follows, the call finishes with retErr
                    // -3.
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            // Success is 1; every failure returns 0 with retErr set to the server number, -3 for
            // no decisive element, or -1 for an exception.
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // プレイヤーの検索

    internal static List<Hashtable> FindPlayers( string gguid, string sguid, string srv, string ssn, string ak, string param, ref int retErr )
    {
        // Built like SetPlayerStatus, with param carrying the already encoded search pairs after
        // an ampersand.
        string uriString = URLFINDPLAYERLIST + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid) + "&" + param + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            List<Hashtable> players = new List<Hashtable>();
            using (reader)
            while(reader.Read())
            {
                // プレイヤーリスト
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Each player becomes a Hashtable with userid as a string (null if absent) and
                    // poid as an int. A missing or non-numeric poid throws, so the call returns
                    // null with retErr -1 and drops the players already collected.
                    Hashtable player = new Hashtable();
                    player.Add("userid",reader.GetAttribute("userid"));
                    player.Add("poid",int.Parse(reader.GetAttribute("poid")));
                    players.Add(player);
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    // An err element anywhere, even after some players, discards the partial list
                    // and returns null.
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            // The list is returned with retErr set to -3. A reply with no player elements yields
            // an empty list rather than null.
            retErr = -3;
            return players;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // シーンの一覧取得

    internal static List<Hashtable> GetSceneInstance( string gguid, string sguid, string srv, string ssn, string ak, ref int retErr )
    {
        string uriString = URLEMUNSCENECOPIES + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            List<Hashtable> list = new List<Hashtable>();
            using (reader)
            while(reader.Read())
            {
                // IsStartElement first skips non-content nodes and is false for end tags, so only
                // start elements reach the checks below.
                if( !reader.IsStartElement() ) continue;
                // シーン属性
                if((reader.Name == "scene") && (reader.NodeType == XmlNodeType.Element))
                {
                    Hashtable scene = new Hashtable();
                    // Each scene element yields sid and count (count is read from playersCount),
                    // both parsed as int. A missing value throws, and the call returns null with
                    // retErr -1.
                    scene.Add("sid",int.Parse(reader.GetAttribute("sid")));
                    scene.Add("count",int.Parse(reader.GetAttribute("playersCount")));
                    list.Add(scene);
                }
                
                // クエリ情報
                else if((reader.Name == "info") && (reader.NodeType == XmlNodeType.Element))
                {
                    if (reader.GetAttribute("key")!=null)
                    {
                        Hashtable info = new Hashtable();
                        info.Add(reader.GetAttribute("key"),reader.GetAttribute("value"));
                    }
                }
                
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            // On success retErr is not written, so it keeps whatever value the caller passed in. A
            // reply without scenes gives an empty list, not null.
            return list;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // シーンプロパティ更新命令

    internal static int SetSceneProperty( string gguid, string sguid, string srv, string ssn, string ak, string param )
    {
        // param is appended straight after the escaped sguid with no separator, so it must start
        // with '&', for example "&key=value". srv, ssn and ak are unescaped, as in the other
        // calls.
        string uriString = URLSETSCENEPROPERTY + "?gguid=" + Uri.EscapeDataString(gguid) + "&sguid=" + Uri.EscapeDataString(sguid) + param + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // シーンプロパティ反映通知
                if((reader.Name == "scene") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The first scene element decides the result: 1 for response OK, otherwise 0.
                    // There is no retErr, so an err element, a reply with no scene element and an
                    // exception also give 0.
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                    return 0;
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    _ = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            return 0;
        }    
        catch (Exception)
        {
            return 0;
        }
    }

    // シーン作成者情報取得

    internal static Hashtable GetSceneCreatorInfo( string gguid, int sid, string srv, string ssn, string ak )
    {
        string uriString = URLGETCREATORINFO + "?gguid=" + Uri.EscapeDataString(gguid) + "&sid=" + sid + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // 作成者パラメータ
                if((reader.Name == "info") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Returns userid, poid and certificate from the first info element. userid and
                    // certificate may be null, but a missing poid throws, and the catch turns the
                    // result into null.
                    Hashtable player = new Hashtable();
                    player.Add("userid",reader.GetAttribute("userid"));
                    player.Add("poid",int.Parse(reader.GetAttribute("poid")));
                    player.Add("certificate",reader.GetAttribute("certificate"));
                    return player;
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    _ = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            // null stands for an err element, a reply without info and an exception alike, and
            // nothing tells them apart.
            return null;
        }    
        catch (Exception)
        {
            return null;
        }
    }

    // プレイヤー所持アイテムの一覧取得

    internal static List<Hashtable> GetItemInstance( string gguid, string srv, string ssn, string ak, string iguid, string poid,  bool autonew, string userid, ref int retErr )
    {
        string optiguid;
        // Each optional parameter is added only when non-null. iguid and userid are escaped, but
        // poid is sent as given.
        if( iguid!=null ){ optiguid = "&iguid=" + Uri.EscapeDataString(iguid);} else { optiguid = "";}
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        string optautonew;
        if( autonew ){ optautonew = "&autonew=true";} else { optautonew = "&autonew=false";}
        // With iguid null, autonew is dropped even when true, so the body carries neither iguid
        // nor autonew.
        if (iguid==null) optautonew = "";    // iguid指定が省略されていたら無効
        string url = URLGETPLAYERITEMSTATUS;
        // The same name=value text that other calls put in a URL is sent here as a form-encoded
        // POST body, so these values do not appear in the URL.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() +  optiguid + optpoid + optautonew + optuserid;
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            // The direct branch uses HttpWebRequest so that it can POST. ContentLength is the
            // UTF-8 byte count, not the string length; the two differ once an escaped value or
            // userid holds non-ASCII text.
            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                // This reader is built from fresh settings with CloseInput, so disposing it also
                // closes the response stream. The whitespace and resolver settings above apply
                // only to the uwpHandle branch.
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                // The two-argument wwwRequestBytes carries the same body bytes, so both transports
                // send identical form data.
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream,settings);
            }

            // Xmlファイルを解析
            List<Hashtable> items = new List<Hashtable>();
            Hashtable item = null;
            List<Hashtable> att;
            // now holds the systime of the latest server element and is copied into each later
            // item, so items that arrive before any server element get null.
            string now = null;
            using (reader)
            while(reader.Read())
            {
                // サーバ時刻
                if((reader.Name == "server") && (reader.NodeType == XmlNodeType.Element))
                {
                    now = reader.GetAttribute("systime");
                    // The server time is passed to NorvefenSystem.SetServerTime as soon as it is
                    // read, and stays set even if the call later fails with an err element.
                    NorvefenSystem.SetServerTime(now);
                }
                // アイテムパラメータ
                else if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    // A new item becomes the current one, and later attribute elements attach to
                    // it until the next item element.
                    item = new Hashtable();
                    item.Add("iguid",reader.GetAttribute("iguid"));
                    item.Add("id",reader.GetAttribute("itemid"));
                    item.Add("name",reader.GetAttribute("name"));
                    item.Add("now",now);
                    item.Add("expire",reader.GetAttribute("exp"));
                    items.Add(item);
                }
                // アイテムパラメータ
                else if((reader.Name == "attribute") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Attributes without a name are skipped. The first named attribute of an item
                    // creates its attr list and later ones append to it, each as name, value and
                    // stamp strings.
                    if (reader.GetAttribute("name")!=null)
                    {
                        if ((item!=null) && (item.ContainsKey("attr")))
                        {
                            att = (List<Hashtable>)item["attr"];
                        }
                        else
                        {
                            att = new List<Hashtable>();
                            item.Add("attr",att);
                        }
                        Hashtable attr = new Hashtable();
                        attr.Add("name",reader.GetAttribute("name"));
                        attr.Add("value",reader.GetAttribute("value"));
                        attr.Add("stamp",reader.GetAttribute("stamp"));
                        att.Add(attr);
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    // An err element discards every item read so far and returns null.
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            return items;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // アイテム公開パラメータの一覧取得 (GetItemClass)

    internal static List<Hashtable> GetItemClass( string gguid, int status, string iguid, string srv, string ssn, string ak, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        string url = URLGETITEMDETAIL;
        // iguid is required here. It is always escaped, and because this line runs before the try,
        // a null gguid or iguid throws to the caller instead of giving retErr -1. status goes out
        // as its decimal text.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&status=" + status + "&iguid=" + Uri.EscapeDataString(iguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optpoid + optuserid;
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream,settings);
            }

            // Xmlファイルを解析
            List<Hashtable> items = new List<Hashtable>();
            Hashtable item = null;
            List<Hashtable> att;
            string now = null;
            using (reader)
            while(reader.Read())
            {
                // サーバ時刻
                if((reader.Name == "server") && (reader.NodeType == XmlNodeType.Element))
                {
                    now = reader.GetAttribute("systime");
                    NorvefenSystem.SetServerTime(now);
                }
                // アイテムパラメータ
                else if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    item = new Hashtable();
                    item.Add("iguid",reader.GetAttribute("iguid"));
                    item.Add("name",reader.GetAttribute("name"));
                    item.Add("desc",reader.GetAttribute("description"));
                    // type and price must parse as integers or the whole call fails with retErr
                    // -1. description is stored under desc, and image as a plain string.
                    item.Add("type",int.Parse(reader.GetAttribute("type")));
                    item.Add("price",int.Parse(reader.GetAttribute("price")));
                    item.Add("image",reader.GetAttribute("image"));
                    item.Add("now",now);
                    items.Add(item);
                }
                // アイテムパラメータ
                else if((reader.Name == "attribute") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Named attributes go into the current item's attr list as in GetItemInstance,
                    // but without a stamp.
                    if (reader.GetAttribute("name")!=null)
                    {
                        if ((item!=null) && (item.ContainsKey("attr")))
                        {
                            att = (List<Hashtable>)item["attr"];
                        }
                        else
                        {
                            att = new List<Hashtable>();
                            item.Add("attr",att);
                        }
                        Hashtable attr = new Hashtable();
                        attr.Add("name",reader.GetAttribute("name"));
                        attr.Add("value",reader.GetAttribute("value"));
                        att.Add(attr);
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            return items;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // アイテムを取得する

    internal static int NewItemInstance( string gguid, string iguid, string srv, string ssn, string ak, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        // A GET, so unlike the POST item calls every parameter travels in the URL.
        string uriString = URLADDPLAYERITEM + "?gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid)  + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5()  + optpoid + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The itemid of the first item element is returned. If it is missing, retErr
                    // is -2 and 0 comes back; a non-numeric itemid throws and gives retErr -1.
                    string itemid = reader.GetAttribute("itemid");
                    if (itemid!=null) {
                        return int.Parse(itemid);
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }
    
    // プレイヤー所持アイテムの属性更新命令

    internal static int SetItemInstanceAttribute( string gguid, string iguid, int id, string attrKey, string attrValue, string srv, string ssn, string ak, string ak3, string ak4oct, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        string url = URLSETPLAYERITEMSTATUS;
        // attrname and attrvalue are escaped twice: "a b" becomes "a%20b" and then "a%2520b", so
        // after the form body is decoded the server receives the once-escaped "a%20b". av here is
        // not PseudoMd5 but ToMd5 over ak3, the once-escaped value and ak4oct, so it changes with
        // the value sent. Both the decoded attrvalue and the av input use that same once-escaped
        // form.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&itemid=" + id +  "&attrname=" + Uri.EscapeDataString(Uri.EscapeDataString(attrKey)) + "&attrvalue=" + Uri.EscapeDataString(Uri.EscapeDataString(attrValue)) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.ToMd5(ak3 + Uri.EscapeDataString(attrValue) + ak4oct) + optpoid + optuserid;
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // 属性更新 OK
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Only the first item element counts: response OK returns 1, and anything else
                    // sets retErr -2 and returns 0.
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }
    
    // プレイヤー所持アイテムの公開属性取得命令

    internal static Hashtable GetItemInstanceAttribute( string gguid, string iguid, int id, string attrKey, string srv, string ssn, string ak, string poid, string userid, ref int retErr )
    {
        // retErr starts at 0, so a null result with retErr still 0 means the reply had neither an
        // attribute nor an err element.
        retErr = 0;
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        string url = URLGETPLAYERITEMATTRVALUE;
        // Same request as GetItemInstanceAttributes. attrname is escaped twice as in
        // SetItemInstanceAttribute, but av uses PseudoMd5 because no value is sent.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&itemid=" + id +  "&attrname=" + Uri.EscapeDataString(Uri.EscapeDataString(attrKey)) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optpoid + optuserid;

        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            string now = null;
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // サーバ時刻
                if((reader.Name == "server") && (reader.NodeType == XmlNodeType.Element))
                {
                    // continue skips the other checks for this node. now reaches the result only
                    // if the server element comes before the attribute.
                    now = reader.GetAttribute("systime");
                    NorvefenSystem.SetServerTime(now);
                    continue;
                }
                // 属性値
                if((reader.Name == "attribute") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Only the first attribute element is returned and later ones are ignored; its
                    // name, value and stamp may each be null.
                    Hashtable info = new Hashtable();
                    info.Add("name",reader.GetAttribute("name"));
                    info.Add("value",reader.GetAttribute("value"));
                    info.Add("stamp",reader.GetAttribute("stamp"));
                    info.Add("now",now);
                    return info;
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            return null;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // プレイヤー所持アイテムの公開属性取得命令 (複数)

    internal static List<Hashtable> GetItemInstanceAttributes( string gguid, string iguid, int id, string attrKey, string srv, string ssn, string ak, string poid, string userid, ref int retErr )
    {
        // Sends the same request as GetItemInstanceAttribute; the difference is in reading, where
        // every attribute element is collected instead of only the first.
        retErr = 0;
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        string url = URLGETPLAYERITEMATTRVALUE;
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&itemid=" + id +  "&attrname=" + Uri.EscapeDataString(Uri.EscapeDataString(attrKey)) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optpoid + optuserid;

        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            string now = null;
            List<Hashtable> rets = new List<Hashtable>();
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // サーバ時刻
                if((reader.Name == "server") && (reader.NodeType == XmlNodeType.Element))
                {
                    now = reader.GetAttribute("systime");
                    NorvefenSystem.SetServerTime(now);
                    continue;
                }
                // 属性値
                if((reader.Name == "attribute") && (reader.NodeType == XmlNodeType.Element))
                {
                    Hashtable info = new Hashtable();
                    info.Add("name",reader.GetAttribute("name"));
                    info.Add("value",reader.GetAttribute("value"));
                    info.Add("stamp",reader.GetAttribute("stamp"));
                    info.Add("now",now);
                    // Each entry carries the now seen so far, so a server element between
                    // attributes changes the value for the entries after it.
                    rets.Add(info);
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            // An empty list, not null, with retErr 0 means the reply held no attributes.
            return rets;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // アイテムを削除する

    internal static int DeleteItemInstance( string gguid, string iguid, int id, string srv, string ssn, string ak, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        // A GET that sends itemid as the decimal id. gguid and iguid are escaped before the try,
        // so a null one throws to the caller.
        string uriString = URLDELETEPLAYERITEM + "?gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&itemid=" + id + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5()  + optpoid + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response") == "OK"){
                        // Success returns the id passed in rather than 1. Only response OK is
                        // accepted; any other response sets retErr -2.
                        return id;
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }
    
    // プレイヤー所持アイテムの公開属性を更新する

    internal static int SetItemClassAttribute( string gguid, string iguid, string attrKey, string attrValue, string srv, string ssn, string ak, string ak3, string ak4oct, ref int retErr )
    {
        string url = URLSETITEMCLASSATTRVALUE;
        // Uses the same double escaping and the same ToMd5-based av as SetItemInstanceAttribute,
        // but sends no itemid, poid or userid.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&attrname=" + Uri.EscapeDataString(Uri.EscapeDataString(attrKey)) + "&attrvalue=" + Uri.EscapeDataString(Uri.EscapeDataString(attrValue)) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.ToMd5(ak3 + Uri.EscapeDataString(attrValue) + ak4oct);
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // 属性更新 OK
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }
    
    // シーン内のすべてのプレイヤーのアイテムをサーバ保持データで初期化する (アイテムを出尽くしたときの再補充に利用する) Native Only

    internal static int ResetMallItemStatus( string gguid, string iguid, string srv, string ssn, string ak, string userid, ref int retErr )
    {
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        // A GET in which iguid is required and userid optional; the reply is read as in
        // ChangeMallItemStatus.
        string uriString = URLRESETPLAYERMALLITEMSTATUS + "?gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    // An item element without response OK does not end the call. Reading goes on
                    // and, if nothing else decides the result, retErr becomes -3.
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // シーン内のすべてのプレイヤーのアイテムのステータスを一括変更する (Native Only)

    internal static int ChangeMallItemStatus( string gguid, string iguid, int status, string srv, string ssn, string ak, string userid, ref int retErr )
    {
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        // status goes out as its decimal text; otherwise the request and the reply handling match
        // ResetMallItemStatus.
        string uriString = URLCHANGEPLAYERMALLITEMSTATUS + "?gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&status=" + status + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // シーン内のアイテムクラスの在庫数を調査する (Native Only)

    internal static int GetItemInstanceNumber( string gguid, string iguid, string srv, string ssn, string ak, string userid, ref int retErr )
    {
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        string uriString = URLGETPLAYERITEMNUM + "?gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) +  "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "item") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The inner try separates a bad or missing amount, reported as retErr -2, from
                    // transport and XML failures, which reach the outer catch as -1. A true amount
                    // of 0 also returns 0, with retErr left as the caller passed it.
                    try
                    {
                        int amount = int.Parse(reader.GetAttribute("amount"));
                        return amount;
                    }
                    catch (System.Exception){
                        retErr = -2;
                        return 0;
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // リーダボードへのスコアの提出 Native Only
    internal static int CommitLeaderBoard( string gguid, string lguid, int tag, string score, string note, string srv, string ssn, string ak, string ak3, string ak4oct, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optnote;
        if( note!=null ){ optnote = "&note=" + Uri.EscapeDataString(note);} else {optnote = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        // note is optional and escaped, while score is appended raw and also fed raw into av with
        // ak3 and ak4oct, so the query and the hash see the same text. poid and userid follow av
        // here.
        string uriString = URLSENDGAMESCORE + "?gguid=" + Uri.EscapeDataString(gguid) + "&lguid=" + Uri.EscapeDataString(lguid) + "&score=" + score + "&tag=" + tag + optnote + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.ToMd5(ak3 + score + ak4oct) + optpoid  + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // スコア送信コマンド
                if((reader.Name == "send") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            // A reply with neither a send nor an err element gives retErr -2 here, not the -3 used
            // by RecordPlayerScore.
            retErr = -2;
            return 0;

        }
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // プレイヤースコアの登録 Native Only
    internal static int RecordPlayerScore( string gguid, int tag, string score, string srv, string ssn, string ak, string ak3, string ak4oct, string poid, string userid, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}

        // score is escaped in the query but hashed unescaped in av; for a plain number such as
        // "1234" the two forms are identical.
        string uriString = URLRECORDPLAYERSCORE + "?gguid=" + Uri.EscapeDataString(gguid) + "&tag=" + tag + "&score=" + Uri.EscapeDataString(score)  + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.ToMd5(ak3 + score + ak4oct) + optpoid + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // スコア送信コマンド
                if((reader.Name == "send") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response") == "OK"){
                        return 1;
                    }
                    retErr = -2;
                    return 0;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // プレイヤースコアの一覧取得 Native Only
    internal static List<Hashtable> GetPlayerScore( string gguid, int tag, int order, int orderby, string startDate, string endDate, string srv, string ssn, string ak, string poid,  string userid, int num, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optnum;
        // num is sent only when positive; 0 or a negative count leaves the parameter out.
        if( num>0 ){ optnum = "&num=" + num;} else {optnum = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        // An empty date skips the check. A non-empty date must pass _Lib_.IsData, otherwise null
        // is returned before any request is made. The dates are then sent unescaped.
        if ((startDate!="")&&(!_Lib_.IsData(startDate))) return null;
        if ((endDate!="")&&(!_Lib_.IsData(endDate))) return null;
        // text holds the full GET URL, not a POST body.
        string text = URLGETPLAYERSCORE + "?gguid=" + Uri.EscapeDataString(gguid) + "&tag=" + tag + "&order=" + order + "&by=" + orderby + "&startdate=" + startDate + "&enddate=" + endDate + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() +  optpoid + optnum + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(text, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( text);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            List<Hashtable> score = new List<Hashtable>();
            using (reader)
            while(reader.Read())
            {
                // スコア情報
                if((reader.Name == "info") && (reader.NodeType == XmlNodeType.Element))
                {
                    Hashtable item = new Hashtable();
                    // tag is copied from the argument rather than from the reply, so every entry
                    // carries the requested tag.
                    item.Add("tag",tag);
                    // A non-empty score attribute gives a single score. Otherwise the entry holds
                    // daily, weekly, monthly and all instead, and each of these may be null.
                    if((reader.GetAttribute("score")!=null)&&(reader.GetAttribute("score")!="")){
                        item.Add("score",reader.GetAttribute("score"));
                    }else{
                        item.Add("daily",reader.GetAttribute("daily"));
                        item.Add("weekly",reader.GetAttribute("weekly"));
                        item.Add("monthly",reader.GetAttribute("monthly"));
                        item.Add("all",reader.GetAttribute("all"));
                    }
                    // stamp comes from the time attribute in both shapes of entry.
                    item.Add("stamp",reader.GetAttribute("time"));
                    score.Add(item);
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            return score;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // トップランク情報の取得 Native Only
    internal static List<Hashtable> GetLeaderBoard( string gguid, string lguid, int type, int orderby, int ex, string srv, string ssn, string ak,  string poid,  string userid, int num, ref int retErr )
    {
        string optpoid;
        if( poid!=null ){ optpoid = "&poid=" + poid;} else {optpoid = "";}
        string optnum;
        if( num>0 ){ optnum = "&num=" + num;} else {optnum = "";}
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        // type, orderby and ex go out as integers. lguid is escaped before the try, so it must not
        // be null.
        string text = URLGAMELEADERBOARD + "?gguid=" + Uri.EscapeDataString(gguid) + "&lguid=" + Uri.EscapeDataString(lguid) + "&type=" + type + "&orderby=" + orderby + "&ex=" + ex + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() +  optpoid + optnum + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(text, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( text);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            List<Hashtable> score = new List<Hashtable>();
            Hashtable item;
            string now = null;
            using (reader)
            while(reader.Read())
            {
                // サーバ時刻
                if((reader.Name == "server") && (reader.NodeType == XmlNodeType.Element))
                {
                    now = reader.GetAttribute("systime");
                    NorvefenSystem.SetServerTime(now);
                }
                // ランキング情報
                else if((reader.Name == "info") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Each info element becomes one entry of string fields. now is the last server
                    // systime seen, or null if none came earlier.
                    item = new Hashtable();
                    item.Add("userid",reader.GetAttribute("userid"));
                    item.Add("score",reader.GetAttribute("score"));
                    item.Add("nickname",reader.GetAttribute("nickname"));
                    item.Add("note",reader.GetAttribute("note"));
                    item.Add("stamp",reader.GetAttribute("time"));
                    item.Add("now",now);
                    score.Add(item);
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            return score;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // プレイヤーランク情報の取得 Native Only
    internal static int GetPlayerRank( string gguid, int type, string lguid, string srv, string ssn, string ak, string userid, ref int retErr )
    {
        string optuserid;
        if( userid!=null ){ optuserid = "&userid=" + Uri.EscapeDataString(userid);} else {optuserid = "";}
        string text = URLGETPLAYERRANK + "?gguid=" + Uri.EscapeDataString(gguid) + "&type=" + type + "&lguid=" + Uri.EscapeDataString(lguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5() + optuserid;
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(text, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( text);
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // 順位
                if((reader.Name == "rank") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The rank is parsed in its own try, so a bad number gives retErr -2. A rank
                    // of 0 would also come back as 0, with retErr unchanged.
                    try{                  
                        return int.Parse(reader.GetAttribute("number"));
                    }
                    catch(Exception)
                    {
                        retErr = -2;
                        return 0;
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }



    // インアプリ決済開始URL取得
    internal static string GetMallURL( string gguid, int type, string iguid, string srv, string ssn, string ak, ref int retErr )
    {
        // type goes out as its decimal text and iguid is required; the request is a GET like the
        // other session calls.
        string uriString = URLAUTOSIGNINREDIRECT + "?gguid=" + Uri.EscapeDataString(gguid) + "&type=" + type.ToString() + "&iguid=" + Uri.EscapeDataString(iguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // インアプリ決済画面URL
                if((reader.Name == "redirect") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The url attribute is returned as is. If it is absent, the result is null
                    // with retErr unchanged, unlike the err and -3 paths.
                    return reader.GetAttribute("url");
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return null;
                }
            }
            retErr = -3;
            return null;
        }    
        catch (Exception)
        {
            retErr = -1;
            return null;
        }
    }

    // serviceディレクトリへのHTTPSアクセスのテスト

    internal static int testHttps( string url )
    {
        // There is no try/catch, so a failed connection or bad XML throws to the caller. Each
        // completed read returns 1, so the call signals success only by not throwing.
        string uriString = url;
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;

            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // There is no NodeType test here: any node named a, start or end tag, ends the
                // read early with the same result.
                if((reader.Name == "a"))
                {
                    return 1;
                }
            }
            return 1;
        }    
    }

    // App Storeのインアプリ決済領収書の確認要求
    internal static int CommitInAppPurchase( string gguid, string iguid, string receipt, int type, string srv, string ssn, string ak )
    {
        string url = URLINAPPPURCHASECONFIRM;
        // receipt is escaped and sent in a POST body, and type goes out as the status parameter.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&status=" + type.ToString() + "&receipt=" + Uri.EscapeDataString(receipt) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            // This method has no uwpHandle branch and uses HttpWebRequest directly in every case.
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.ContentType = "application/x-www-form-urlencoded";
            http.ContentLength = postDataBytes.Length;
            Stream reqStream = http.GetRequestStream();
            reqStream.Write(postDataBytes, 0, postDataBytes.Length);
            reqStream.Close();
            HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
            Stream resStream = http_res.GetResponseStream();
            
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            // The reader uses its own settings with CloseInput, so disposing it closes the
            // response stream; the settings built just above are not passed in.
            XmlReader reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "response") && (reader.NodeType == XmlNodeType.Element))
                {
                    // The status of the first response element is returned directly. An err
                    // element returns its number instead, and -3 or -1 mean no element or an
                    // exception.
                    return int.Parse(reader.GetAttribute("status"));
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }

    // Google Playの決済領収書の確認要求
    internal static int CommitInAppBilling( string gguid, string iguid, string receipt, string signature, int keyIndex, int type, string srv, string ssn, string ak )
    {
        string url = URLINAPPBILLINGCONFIRM;
        // Sends the same fields as CommitInAppPurchase plus the escaped signature and keyIndex as
        // kidx; the reply is read the same way.
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&iguid=" + Uri.EscapeDataString(iguid) + "&status=" + type.ToString() + "&receipt=" + Uri.EscapeDataString(receipt) + "&sign=" + Uri.EscapeDataString(signature) + "&kidx=" + keyIndex + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak + "&av=" + _NorvefenCodec_.PseudoMd5();
        
        // 文字列をbyte型配列に変換
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        
        // HttpWebRequest の作成
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
            http.Method = "POST";
            http.ContentType = "application/x-www-form-urlencoded";
            http.ContentLength = postDataBytes.Length;
            Stream reqStream = http.GetRequestStream();
            reqStream.Write(postDataBytes, 0, postDataBytes.Length);
            reqStream.Close();
            HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
            Stream resStream = http_res.GetResponseStream();
            
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                if((reader.Name == "response") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("status"));
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }
    
    /// <summary>
    /// Registers an account with a form POST that carries no srv, ssn, ak or av. Returns 0 on
    /// success, -2 when the response is not OK, the server number on err, -3 for no element and -1
    /// for an exception. Every argument is escaped before the try, so a null one throws to the
    /// caller.
    /// </summary>
    internal static int NewUser( string gguid, string gamecode, string userid, string passwd, string email )
    {
        string url = URLNEWUSER;
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&gamecode=" + Uri.EscapeDataString(gamecode) + "&userid=" + Uri.EscapeDataString(userid) + "&password=" + Uri.EscapeDataString(passwd) + "&email=" + Uri.EscapeDataString(email);
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // ToUpper makes the OK check case-insensitive. A player element with no
                    // response attribute makes ToUpper throw, which returns -1.
                    if( reader.GetAttribute("response").ToUpper() == "OK"){
                        return 0;
                    }else{
                        return -2;
                    }
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }
    
    /// <summary>
    /// Asks the server for a new account with a GET and returns the userid and password through the
    /// ref parameters, using the same result codes as NewUser.
    /// </summary>
    internal static int GetNewUser( string gguid, string gamecode, ref string userid, ref string passwd )
    {
        string uriString = URLGETNEWUSER + "?gguid=" + Uri.EscapeDataString(gguid) + "&gamecode=" + Uri.EscapeDataString(gamecode);
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Attribute names are matched case-sensitively, so the reply must use exactly
                    // Userid and Pwd. Both ref values are overwritten before the null check, so
                    // after -2 one of them may be set and the other null.
                    userid = reader.GetAttribute("Userid");
                    passwd = reader.GetAttribute("Pwd");
                    if( (userid == null) || (passwd == null) ){
                        return -2;
                    }else{
                        return 0;
                    }
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }
    
    /// <summary>
    /// Updates the account with a POST that, unlike NewUser, also carries the session fields and
    /// av; the result codes match NewUser.
    /// </summary>
    internal static int UpgradeUser( string gguid, string userid, string passwd, string email , string srv, string ssn, string ak)
    {
        string url = URLUPGRADEUSER;
        string text = "gguid=" + Uri.EscapeDataString(gguid) + "&userid=" + Uri.EscapeDataString(userid) + "&password=" + Uri.EscapeDataString(passwd) + "&email=" + Uri.EscapeDataString(email) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        byte[] postDataBytes = Encoding.UTF8.GetBytes(text);
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                HttpWebRequest  http = (HttpWebRequest)WebRequest.Create(url);
                http.Method = "POST";
                http.ContentType = "application/x-www-form-urlencoded";
                http.ContentLength = postDataBytes.Length;
                Stream reqStream = http.GetRequestStream();
                reqStream.Write(postDataBytes, 0, postDataBytes.Length);
                reqStream.Close();
                HttpWebResponse  http_res = (HttpWebResponse)http.GetResponse();
                Stream resStream = http_res.GetResponseStream();
                reader = XmlReader.Create(resStream, new XmlReaderSettings() { CloseInput = true });
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( url, postDataBytes );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }

            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    if( reader.GetAttribute("response").ToUpper() == "OK"){
                        return 0;
                    }else{
                        return -2;
                    }
                }
                // エラーメッセージ
                if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    return int.Parse(reader.GetAttribute("no"));
                }
            }
            return -3;
        }    
        catch (Exception)
        {
            return -1;
        }
    }

    // ニックネーム設定命令
    internal static int SetPlayerNickname( string gguid, string srv, string ssn, string ak, string nickname, ref int retErr )
    {
        string uriString = URLSETPLAYERNICKNAME + "?gguid=" + Uri.EscapeDataString(gguid) + "&nickname=" + Uri.EscapeDataString(nickname) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // Success requires the server to echo back exactly the nickname sent, compared
                    // as plain strings. A different echo is not an error by itself, and the call
                    // ends with -3 unless an err element follows.
                    if( reader.GetAttribute("nickname") == nickname)
                    {
                        return 1;
                    }
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

    // ニックネーム取得命令
    internal static int GetPlayerNickname( string gguid, string srv, string ssn, string ak, ref string nickname, ref int retErr )
    {
        string uriString = URLGETPLAYERNICKNAME + "?gguid=" + Uri.EscapeDataString(gguid) + "&srv=" + srv + "&ssn=" + ssn + "&ak=" + ak+ "&av=" + _NorvefenCodec_.PseudoMd5();
        try
        {
            ServicePointManager.ServerCertificateValidationCallback = AcceptAllCertifications;
            // Xmlリーダーの生成
            XmlUrlResolver resolver = new XmlUrlResolver();
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.XmlResolver = resolver;
            settings.IgnoreWhitespace = true;
            XmlReader reader;
            if (_UWWW_.instance.uwpHandle==null) {
                reader = XmlReader.Create(uriString, settings);
            } else {
                byte[] result = _UWWW_.instance.uwpHandle.wwwRequestBytes( uriString );
                Stream stream = new MemoryStream(result);
                reader = XmlReader.Create(stream, settings);
            }
            
            // Xmlファイルを解析
            using (reader)
            while(reader.Read())
            {
                // プレイヤーパラメータ反映通知
                if((reader.Name == "player") && (reader.NodeType == XmlNodeType.Element))
                {
                    // nickname is overwritten with the attribute, null if it is absent, and 1 is
                    // still returned.
                    nickname = reader.GetAttribute("nickname");
                    return 1;
                }
                // エラーメッセージ
                else if((reader.Name == "err") && (reader.NodeType == XmlNodeType.Element))
                {
                    retErr = int.Parse(reader.GetAttribute("no"));
                    return 0;
                }
            }
            retErr = -3;
            return 0;
        }    
        catch (Exception)
        {
            retErr = -1;
            return 0;
        }
    }

}
