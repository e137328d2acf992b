/// <summary>
/// Wraps item-related web API calls in asynchronous requests whose results come back through
/// caller-supplied callbacks. The calls cover fetching item instances and classes, creating and
/// deleting instances, reading and writing attributes, building a mall URL, and changing mall item
/// status. Each entry point packs its arguments into an _InternalCallEventArgs_, using a fixed slot
/// layout in its data array, and queues the matching ...Background method on DatabaseThreadPool.
/// That method unpacks the slots, calls _webapi_, writes the result into data[0] and the status
/// into code, then hands the same object to a ...Completion method. The Completion method routes it
/// to the matching On...CompletionHandler, either through game.launcher or through
/// game.interThreadQueue, and that handler invokes the caller's callback with code, data[0] and
/// token.
/// </summary>
internal class _Item_ {
    // ゲートウェイアイテムのインスタンスを取得する
    public static void GetItemInstance(NorvefenGame game, OnCallCompletionWithData cb, object token)
    {
        // The check runs synchronously on the calling thread, before anything is queued. A null
        // callback therefore throws to the caller and no web call is made.
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        // Every GetItemInstance overload uses this slot layout, and GetItemInstanceBackground
        // reads it back: [0] game, [1] iguid, [2] poid as a string, [3] autonew, [4] userid. This
        // overload leaves iguid, poid and userid null and autonew false.
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = null;
        param.data[2] = null;
        // Slot 3 must always hold a boxed bool, because GetItemInstanceBackground unboxes it with
        // a (bool) cast and a null there would throw on the pool thread.
        param.data[3] = false;
        param.data[4] = null;

        // The method returns as soon as the work item is queued. The result reaches the caller
        // only through cb, on whatever thread GetItemInstanceCompletion routes it to.
        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    public static void GetItemInstance(NorvefenGame game, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        // This overload looks up by iguid and passes autonew through to the web call unchanged.
        // poid and userid stay null.
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        param.data[3] = autonew;
        param.data[4] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    /// <summary>
    /// A numeric poid selects the target. iguid stays null and autonew is false, as in the
    /// parameterless form.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, int poid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = null;
        // poid is stored as its decimal string, so 42 becomes "42", because the background method
        // and the web call take it as a string. Overloads without a poid leave this slot null.
        param.data[2] = poid.ToString();
        param.data[3] = false;
        param.data[4] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    public static void GetItemInstance(NorvefenGame game, string userid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = null;
        param.data[2] = null;
        param.data[3] = false;
        // userid goes in the last slot, [4]. No GetItemInstance overload fills both the poid slot
        // and the userid slot.
        param.data[4] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    /// <summary>
    /// This overload combines a numeric poid with iguid and autonew. userid stays null.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, int poid, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = iguid;
        // This overload uses the same poid string conversion as the poid-only form, so the web
        // call receives poid and iguid together.
        param.data[2] = poid.ToString();
        param.data[3] = autonew;
        param.data[4] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    /// <summary>
    /// This overload matches the poid-and-iguid form but is keyed by userid in slot 4 instead of
    /// poid in slot 2.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, string userid, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        param.data[3] = autonew;
        param.data[4] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceBackground), param);
    }
    internal static void OnItemInstanceCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // By the time this runs, the background method has replaced data[0], which held the game,
        // with the fetched list, or with null on failure. code holds 0 on success or the web API
        // error code. The cast assumes callback holds an OnCallCompletionWithData, which every
        // GetItemInstance overload stores.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    public static void GetItemClass(NorvefenGame game, int option, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // This is the three-slot layout: [0] game, [1] poid, [2] userid. GetItemClassBackground
        // uses the array length alone to decide there is no iguid, so the length and that check
        // must change together.
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = null;
        param.data[2] = null;
        // option travels in code rather than in data. GetItemClassBackground reads it before
        // GetItemClassCompletion overwrites code with the result status.
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    public static void GetItemClass(NorvefenGame game, int poid, int option, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[3];
        param.data[0] = game;
        // poid sits in slot 1 of the three-slot layout, but in slot 2 of the four-slot layout used
        // by the iguid overloads.
        param.data[1] = poid.ToString();
        param.data[2] = null;
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    public static void suGetItemClass(NorvefenGame game, string userid, int option, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = null;
        // This form puts userid in slot 2 of the three-slot layout and leaves poid null.
        param.data[2] = userid;
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    public static void GetItemClass(NorvefenGame game, int option, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Four slots mark the iguid form for GetItemClassBackground: [0] game, [1] iguid, [2]
        // poid, [3] userid.
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        param.data[3] = null;
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    public static void GetItemClass(NorvefenGame game, int poid, int option, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        // This form uses the four-slot layout with poid in slot 2 as a decimal string and userid
        // null.
        param.data[2] = poid.ToString();
        param.data[3] = null;
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    public static void suGetItemClass(NorvefenGame game, string userid, int option, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        // This form uses the four-slot layout with userid in slot 3 and poid null.
        param.data[3] = userid;
        param.code = option;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemClassBackground), param);
    }
    internal static void OnItemClassCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] now holds the item class list returned by the web call, or null on failure. code
        // is 0 on success or the error code, and option is no longer present in code.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    public static void NewItemInstance(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        // No null check is made on cb. OnNewItemInstanceCompletionHandler skips the call when cb
        // is null, so the creation still runs but nobody is notified.
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Slot layout read by NewItemInstanceBackground: [0] game, [1] iguid, [2] poid as a
        // string, [3] userid.
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        param.data[3] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(NewItemInstanceBackground), param);
    }
    public static void NewItemInstance(NorvefenGame game, int poid, string iguid, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        // The poid form fills slot 2 and leaves userid null.
        param.data[2] = poid.ToString();
        param.data[3] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(NewItemInstanceBackground), param);
    }
    public static void NewItemInstance(NorvefenGame game, string userid, string iguid, OnCallCompletionWithData cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        // The userid form fills slot 3 and leaves poid null.
        param.data[3] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(NewItemInstanceBackground), param);
    }
    internal static void OnNewItemInstanceCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] holds the int returned by _webapi_.NewItemInstance, boxed. That value is 0 on
        // failure, and code then carries the error.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    public static void SetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string attrKey, string attrValue, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Six slots: [0] game, [1] iguid, [2] attrKey, [3] attrValue, [4] poid, [5] userid. The
        // attribute id travels separately in code.
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = attrValue;
        param.data[4] = null;
        param.data[5] = null;
        // code carries id into SetItemInstanceAttributeBackground, which reads it as attrid. The
        // completion step later overwrites code with the result status.
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(SetItemInstanceAttributeBackground), param);
    }
    public static void SetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string attrKey, string attrValue, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = attrValue;
        // This form adds a poid string in slot 4; slot 5 for userid stays null.
        param.data[4] = poid.ToString();
        param.data[5] = null;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(SetItemInstanceAttributeBackground), param);
    }
    public static void SetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string attrKey, string attrValue, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = attrValue;
        param.data[4] = null;
        // This form adds userid in slot 5; slot 4 for poid stays null.
        param.data[5] = userid;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(SetItemInstanceAttributeBackground), param);
    }
    internal static void OnSetItemInstanceAttributeCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // OnCallCompletion receives only code and token, so the caller learns only success (0) or
        // the error code. No value is returned for writes.
        OnCallCompletion cb = (OnCallCompletion)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.token);
        }
    }
    internal static void GetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string attrKey, OnCallCompletionWithData cb, object token, int type)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // This layout differs from SetItemInstanceAttribute: [1] iguid, [2] attrKey, [3] poid, [4]
        // type, [5] userid. The background method reads by these exact indexes.
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = null;
        // type is boxed as int and unboxed with (int). In the background method, 0 selects a
        // single attribute Hashtable and any other value selects a list.
        param.data[4] = type;
        param.data[5] = null;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceAttributeBackground), param);
    }
    internal static void GetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string attrKey, OnCallCompletionWithData cb, object token, int type)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        // The poid string goes into slot 3 here, not slot 4 as in SetItemInstanceAttribute.
        param.data[3] = poid.ToString();
        param.data[4] = type;
        param.data[5] = null;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceAttributeBackground), param);
    }
    internal static void GetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string attrKey, OnCallCompletionWithData cb, object token, int type)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[6];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = null;
        param.data[4] = type;
        // userid occupies slot 5 in both attribute layouts.
        param.data[5] = userid;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceAttributeBackground), param);
    }
    internal static void OnGetItemInstanceAttributeCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] is a Hashtable when type was 0, a List of Hashtable otherwise, or null on
        // failure. The callback must expect the shape it asked for.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    internal static void DeleteItemInstance(NorvefenGame game, string iguid, int id, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Slot layout: [0] game, [1] iguid, [2] poid, [3] userid, with id carried in code. cb is
        // not checked because only a status is reported and the handler tolerates null.
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        param.data[3] = null;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(DeleteItemInstanceBackground), param);
    }
    internal static void DeleteItemInstance(NorvefenGame game, int poid, string iguid, int id, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        // The poid form fills slot 2 with the decimal string.
        param.data[2] = poid.ToString();
        param.data[3] = null;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(DeleteItemInstanceBackground), param);
    }
    internal static void DeleteItemInstance(NorvefenGame game, string userid, string iguid, int id, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;
        // The userid form fills slot 3.
        param.data[3] = userid;
        param.code = id;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(DeleteItemInstanceBackground), param);
    }
    internal static void OnDeleteItemInstanceCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] still holds the game object here, because DeleteItemInstanceBackground never
        // writes a result into it. Only code is meaningful.
        OnCallCompletion cb = (OnCallCompletion)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.token);
        }
    }
    internal static void GetMallURL(NorvefenGame game, int type, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Only two slots are used: [0] game and [1] iguid. type travels in code and is read by
        // GetMallURLBackground before code is overwritten.
        param.data = new object[2];
        param.data[0] = game;
        param.data[1] = iguid;
        param.code = type;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetMallURLBackground), param);
    }
    internal static void OnGetMallURLCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] is the URL with a session parameter appended on success, or an empty string on
        // failure. It is never null and never the game object.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    internal static void ResetMallItemStatus(NorvefenGame game, string iguid, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Slot layout: [0] game, [1] iguid, [2] userid. The mall status requests have no poid
        // form.
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(ResetMallItemStatusBackground), param);
    }
    internal static void ResetMallItemStatus(NorvefenGame game, string userid, string iguid, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = iguid;
        // The userid form fills slot 2, which ResetMallItemStatusBackground reads as userid.
        param.data[2] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(ResetMallItemStatusBackground), param);
    }
    internal static void OnResetMallItemStatusCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // No result value is delivered. The caller sees only 0 or the error code.
        OnCallCompletion cb = (OnCallCompletion)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.token);
        }
    }
    internal static void ChangeMallItemStatus(NorvefenGame game, string iguid, int status, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        // status is boxed as int and unboxed with (int) in ChangeMallItemStatusBackground, so this
        // slot must hold an int. userid follows in slot 3.
        param.data[2] = status;
        param.data[3] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(ChangeMallItemStatusBackground), param);
    }
    internal static void ChangeMallItemStatus(NorvefenGame game, string userid, string iguid, int status, OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[4];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = status;
        // The userid form fills slot 3 after the status.
        param.data[3] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(ChangeMallItemStatusBackground), param);
    }
    internal static void OnChangeMallItemStatusCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // Like the reset request, only code and token reach the callback.
        OnCallCompletion cb = (OnCallCompletion)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.token);
        }
    }
    internal static void GetItemInstanceNumber(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // Slot layout: [0] game, [1] iguid, [2] userid. A callback is required because the result
        // is delivered as data.
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = null;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceNumberBackground), param);
    }
    internal static void GetItemInstanceNumber(NorvefenGame game, string userid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (cb == null)
        {
            // コールバック無しの処理は禁止
            throw new System.NullReferenceException();
        }

        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        param.data = new object[3];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = userid;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(GetItemInstanceNumberBackground), param);
    }
    internal static void OnGetItemInstanceNumberCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // data[0] holds the int returned by _webapi_.GetItemInstanceNumber, boxed. It is set
        // whether or not code reports an error.
        OnCallCompletionWithData cb = (OnCallCompletionWithData)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.data[0], param.token);
        }
    }
    public static void SetItemClassAttribute(NorvefenGame game, string iguid, string attrKey, string attrValue,OnCallCompletion cb, object token)
    {
        _InternalCallEventArgs_ param = new _InternalCallEventArgs_();

        param.callback = cb;
        param.token = token;
        // SetItemClassAttributeBackground reads [0] game, [1] iguid, [2] attrKey and [3]
        // attrValue. There is no poid or userid variant for class attributes.
        param.data = new object[5];
        param.data[0] = game;
        param.data[1] = iguid;
        param.data[2] = attrKey;
        param.data[3] = attrValue;

        DatabaseThreadPool.QueueUserWorkItem(
            new System.Threading.WaitCallback(SetItemClassAttributeBackground), param);
    }
    internal static void OnSetItemClassAttributeCompletionHandler(object s, System.EventArgs e)
    {
        // メインスレッドからの呼出し
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // This handler reports only the status code and token.
        OnCallCompletion cb = (OnCallCompletion)param.callback;

        if (cb != null)
        {
            // ユーザー指定のコールバック関数呼出し
            cb(param.code, param.token);
        }
    }
    // ゲートウェイアイテムのインスタンスを取得するバックグラウンド処理
    internal static void GetItemInstanceBackground(object s)
    {
        // The method unpacks the five-slot layout written by the GetItemInstance overloads. A slot
        // holding a different type makes its cast throw here on the pool thread.
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string poid = (string)param.data[2];
        bool autonew = (bool)param.data[3];
        string userid = (string)param.data[4];
        int retErr = 0;
        long start_time;
        System.Collections.Generic.List<System.Collections.Hashtable> item_list;
        int elapsed_time;

        // The start time is taken before the web call so that a quick failure can be padded to a
        // minimum duration below.
        start_time = System.DateTime.Now.Ticks;

        // WEBAPIを呼び出す
        item_list = _webapi_.GetItemInstance(
            game.gameGGUID,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            iguid, poid, autonew, userid,
            ref retErr);

        // 結果をパラメータにセットする
        param.data[0] = item_list;

        // A null list is the only failure signal here. An empty list counts as success and is
        // passed through unchanged in data[0].
        if (item_list != null)
        {
            // 成功
            GetItemInstanceCompletion( game, 0, param );
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // Failures that return in under INT_WAIT_EVENT_TIMEOUT ms sleep for
            // INT_WAIT_EVENT_TIMEOUT + 200 - elapsed, so the callback fires about
            // INT_WAIT_EVENT_TIMEOUT + 200 ms after start. For example, a failure after 300 ms
            // sleeps INT_WAIT_EVENT_TIMEOUT - 100 ms. A failure that took INT_WAIT_EVENT_TIMEOUT
            // ms or more is reported with no extra wait.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                // Thread.Sleep blocks this pool thread only. The caller's thread has already
                // returned from GetItemInstance.
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // The code passed on is whatever the web call wrote through ref retErr. It starts at 0
            // and stays 0 unless the call sets it.
            GetItemInstanceCompletion( game, retErr, param );
        }
    }
    static void GetItemInstanceCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // code is written before the handler is scheduled, so the handler, which runs later on
        // another thread, reads the final status together with data[0].
        p.code = code;

        // UsePseudoSTA chooses the route to the thread that will run the user callback. In both
        // routes the lambda captures p, so the same param object reaches the handler.
        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnItemInstanceCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // Every completion step in this class writes to this same queue, possibly from
                // several pool threads at once. Each enqueue therefore takes the lock on the queue
                // object itself.
                game.interThreadQueue.Enqueue(() => OnItemInstanceCompletionHandler(p, null));
            }
        }
    }
    // アイテムクラスのインスタンスを取得するバックグラウンド処理
    internal static void GetItemClassBackground(object s)
    {
        int retErr = 0;
        string iguid;
        string poid;
        string userid;   

        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        // option was carried in code by the requesting overload. It must be read now, because
        // GetItemClassCompletion overwrites code with the result status.
        int option = param.code;

        // The array length tells the two request shapes apart. With three slots, an empty iguid is
        // sent and poid and userid sit at [1] and [2]. With four slots, iguid is at [1], poid at
        // [2] and userid at [3].
        if (param.data.Length == 3)     // GetItemClass
        {                    
            iguid = "";
            poid = (string)param.data[1];
            userid = (string)param.data[2];
        }
        else                            // GetItemClass_iguid
        {
            iguid = (string)param.data[1];
            poid = (string)param.data[2];
            userid = (string)param.data[3];
        }

        long start_time;
        System.Collections.Generic.List<System.Collections.Hashtable> item_list;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        // WEBAPIを呼び出す
        item_list = _webapi_.GetItemClass(
            game.gameGGUID,
            option,
            iguid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            poid,
            userid,
            ref retErr);

        // 結果をパラメータにセットする
        param.data[0] = item_list;

        // As with instances, null means failure. Whatever came back replaces the game in data[0]
        // for the handler.
        if (item_list != null)
        {
            // 成功
            GetItemClassCompletion(game, 0, param);
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // Failures are padded with the same minimum wait as in GetItemInstanceBackground,
            // until about INT_WAIT_EVENT_TIMEOUT + 200 ms after start when the call returned
            // sooner than INT_WAIT_EVENT_TIMEOUT.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // retErr from the web call becomes the code the class callback receives.
            GetItemClassCompletion(game, retErr, param);
        }
    }
    static void GetItemClassCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        p.code = code;

        // The route chosen here matches the other completion steps. The handler reads option-free
        // code and the list in data[0].
        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnItemClassCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                game.interThreadQueue.Enqueue(() => OnItemClassCompletionHandler(p, null));
            }
        }
    }
    // アイテムインスタンスを新規作成するバックグラウンド処理
    internal static void NewItemInstanceBackground(object s)
    {
        // The method unpacks the four-slot layout from NewItemInstance: iguid, poid string and
        // userid, any of which may be null.
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string poid = (string)param.data[2];
        string userid = (string)param.data[3];
        int retErr = 0;
        int ret;
        long start_time;
        int elapsed_time;

        // The start time is taken before the call so that the failure branch can compute how long
        // the request took.
        start_time = System.DateTime.Now.Ticks;

        // WEBAPIを呼び出す
        ret = _webapi_.NewItemInstance(
            game.gameGGUID,
            iguid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            poid,
            userid,
            ref retErr);

        // 結果をパラメータにセットする
        param.data[0] = ret;

        // The web call returns an int here, and 0 means failure. Any nonzero value is success, and
        // that value is what the callback receives in data[0].
        if (ret == 0)
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // A fast failure sleeps up to about INT_WAIT_EVENT_TIMEOUT + 200 ms from start, for
            // example INT_WAIT_EVENT_TIMEOUT ms after a 200 ms failure.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // On failure, retErr becomes the code while data[0] keeps the 0 returned by the call.
            NewItemInstanceCompletion(game, retErr, param);
        }
        else
        {
            // 成功
            NewItemInstanceCompletion(game, 0, param);
        }
    }
    static void NewItemInstanceCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status is stored on the shared param object before it is passed to the other thread.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnNewItemInstanceCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues under the same lock used by every other completion step in this
                // class.
                game.interThreadQueue.Enqueue(() => OnNewItemInstanceCompletionHandler(p, null));
            }
        }
    }
    internal static void SetItemInstanceAttributeBackground(object s)
    {
        // The method unpacks the six-slot layout from SetItemInstanceAttribute and sends the key
        // and value pair to the web call. attrid comes from code.
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string key = (string)param.data[2];
        string val = (string)param.data[3];
        string poid = (string)param.data[4];
        string userid = (string)param.data[5];
        // The id must be read here, because SetItemInstanceAttributeCompletion overwrites code
        // with the result status.
        int attrid = param.code;
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        // Besides the combined omisAk value used by every call in this class, this request also
        // passes omisAk3 and omisAk4oct as separate arguments, as SetItemClassAttribute does.
        ret = _webapi_.SetItemInstanceAttribute(
            game.gameGGUID,
            iguid,attrid,key,val,
            game.omisSrv,game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            game.omisAk3,game.omisAk4oct,
            poid,userid,
            ref retErr);
        
        // A return of 0 from the web call means failure. The wait and the retErr reporting follow
        // the same pattern as the other background methods.
        if (ret == 0)
        {
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // The minimum-duration padding is the same as elsewhere: a 500 ms failure sleeps
            // INT_WAIT_EVENT_TIMEOUT - 300 ms.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
             {
                 System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }
            // Nothing is written to data[0], and the callback type receives only the code.
            SetItemInstanceAttributeCompletion(game, retErr, param );
        }
        else
        {
            // 成功
            SetItemInstanceAttributeCompletion(game, 0, param);
        }
    }
    static void SetItemInstanceAttributeCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status code overwrites the attribute id that code carried in.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnSetItemInstanceAttributeCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the attribute-write handler under the queue lock.
                game.interThreadQueue.Enqueue(() => OnSetItemInstanceAttributeCompletionHandler(p, null));
            }
        }
    }
    internal static void GetItemInstanceAttributeBackground(object s)
    {
        // The method reads the GetItemInstanceAttribute layout out of index order: key from [2],
        // poid from [3], type from [4] and userid from [5].
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string poid = (string)param.data[3];
        string userid = (string)param.data[5];
        string key = (string)param.data[2];
        // type is unboxed as int, so the requesting overload must have stored an int there, which
        // all three GetItemInstanceAttribute overloads do.
        int type = (int)param.data[4];
        int attrid = param.code;
        int retErr = 0;
        long start_time;
        System.Collections.Hashtable attr;
        System.Collections.Generic.List<System.Collections.Hashtable> attr_list;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        // A type of 0 asks _webapi_.GetItemInstanceAttribute for one Hashtable. Any other value,
        // including negative ones, calls GetItemInstanceAttributes for a list. Both results land
        // in data[0].
        if (type == 0)
        {
            attr = _webapi_.GetItemInstanceAttribute(
                game.gameGGUID,
                iguid, attrid, key,
                game.omisSrv, game.omisSsn,
                game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
                poid,
                userid,
                ref retErr);
            param.data[0] = attr;
        }
        else
        {
            attr_list = _webapi_.GetItemInstanceAttributes(
                game.gameGGUID,
                iguid, attrid, key,
                game.omisSrv, game.omisSsn,
                game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
                poid,
                userid,
                ref retErr);
            param.data[0] = attr_list;
        }

        // Success is judged on data[0] rather than on a local, so both branches share one null
        // check. On failure, null replaces the game in data[0].
        if (param.data[0] != null)
        {
            // 成功
            GetItemInstanceAttributeCompletion( game, 0, param );
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // The failure padding is the same as in the other background methods, with
            // INT_WAIT_EVENT_TIMEOUT + 200 - elapsed ms when elapsed is below
            // INT_WAIT_EVENT_TIMEOUT.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // The callback receives retErr together with a null data[0].
            GetItemInstanceAttributeCompletion( game, retErr, param );
        }
    }
    static void GetItemInstanceAttributeCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // This stores the final status before dispatch so that the handler sees it together with
        // the attribute result.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnGetItemInstanceAttributeCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the attribute-read handler under the shared queue lock.
                game.interThreadQueue.Enqueue(() => OnGetItemInstanceAttributeCompletionHandler(p, null));
            }
        }
    }
    // アイテムインスタンスを削除するバックグラウンド処理
    internal static void DeleteItemInstanceBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string poid = (string)param.data[2];
        string userid = (string)param.data[3];
        // The id passed to DeleteItemInstance arrives here through code and is sent as attrid.
        int attrid = param.code;
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        // WEBAPIを呼び出す
        ret = _webapi_.DeleteItemInstance(
            game.gameGGUID,
            iguid, attrid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            poid,
            userid,
            ref retErr);

        // A return of 0 is failure and nonzero is success. ret is never stored, so the callback
        // gets only the code.
        if (ret == 0)
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // A fast failure is delayed until about INT_WAIT_EVENT_TIMEOUT + 200 ms after start
            // before it is reported.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // retErr is reported as the status, and the id that code held is lost at this point.
            DeleteItemInstanceCompletion(game, retErr, param);
        }
        else
        {
            // 成功
            DeleteItemInstanceCompletion(game, 0, param);
        }
    }
    internal static void DeleteItemInstanceCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status overwrites the id held in code before dispatch.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnDeleteItemInstanceCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the delete handler under the queue lock.
                game.interThreadQueue.Enqueue(() => OnDeleteItemInstanceCompletionHandler(p, null));
            }
        }
    }
    internal static void GetMallURLBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        // type was carried in code by GetMallURL and is read before the completion step overwrites
        // code.
        int type = param.code;
        int retErr = 0;
        long start_time;
        string url;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        url = _webapi_.GetMallURL(
            game.gameGGUID,
            type,
            iguid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            ref retErr);

        // data[0] is reset to an empty string first, so on failure the callback receives ""
        // instead of the game object that slot held.
        param.data[0] = "";

        if (url != null)
        {
            // Url取得成功
            url = url.Trim();
            // A URL that already has a query string gets the session parameter after '&';
            // otherwise it gets it after '?'. The URL was trimmed just before this, so stray
            // whitespace does not end up in front of the separator.
            if (url.IndexOf('?') >= 0)
            {
                // session is made of six values, each formatted as at least eight lowercase hex
                // digits with zero padding. omisSrv and omisSsn are strings parsed with int.Parse,
                // so they must be decimal integers or the parse throws. For example, an omisSrv of
                // "255" becomes 000000ff.
                param.data[0] = url + "&" + string.Format("session={0:x8}{1:x8}{2:x8}{3:x8}{4:x8}{5:x8}",
                    int.Parse(game.omisSrv),
                    int.Parse(game.omisSsn),
                    game.omisAk1,
                    game.omisAk2,
                    game.omisAk3,
                    game.omisAk4);
            }
            else
            {
                // This branch builds the same session string as the '&' branch, so any change to
                // its format has to be made in both places.
                param.data[0] = url + "?" + string.Format("session={0:x8}{1:x8}{2:x8}{3:x8}{4:x8}{5:x8}",
                    int.Parse(game.omisSrv),
                    int.Parse(game.omisSsn),
                    game.omisAk1,
                    game.omisAk2,
                    game.omisAk3,
                    game.omisAk4);
            }

            // On success the composed URL is in data[0] and code is 0.
            GetMallURLCompletion(game, 0, param);
        }
        else
        {
            // Url取得失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // When no URL comes back, the request is held to the same minimum duration as the
            // other failures, until about INT_WAIT_EVENT_TIMEOUT + 200 ms after start.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // retErr reaches the callback together with the empty string in data[0].
            GetMallURLCompletion( game, retErr, param );
        }
    }
    static void GetMallURLCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status overwrites the type that code carried in.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnGetMallURLCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the mall URL handler under the shared queue lock.
                game.interThreadQueue.Enqueue(() => OnGetMallURLCompletionHandler(p, null));
            }
        }
    }
    internal static void ResetMallItemStatusBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        // This request has no poid slot, so userid is read from [2].
        string userid = (string)param.data[2];
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        ret = _webapi_.ResetMallItemStatus(
            game.gameGGUID,
            iguid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            userid,
            ref retErr);

        // A nonzero ret from the web call means success here too. Only the code reaches the
        // callback.
        if (ret != 0)
        {
            // 成功
            ResetMallItemStatusCompletion(game, 0, param);
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // A fast failure sleeps until about INT_WAIT_EVENT_TIMEOUT + 200 ms after start. A
            // slower one is reported immediately.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            ResetMallItemStatusCompletion(game, retErr, param);
        }
    }
    static void ResetMallItemStatusCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status is set on the shared param object before the handler is scheduled.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnResetMallItemStatusCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the reset handler under the queue lock.
                game.interThreadQueue.Enqueue(() => OnResetMallItemStatusCompletionHandler(p, null));
            }
        }
    }
    internal static void ChangeMallItemStatusBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        // The value is unboxed with (int), matching the int stored by both ChangeMallItemStatus
        // overloads.
        int newstatus = (int)param.data[2];
        string userid = (string)param.data[3];
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        ret = _webapi_.ChangeMallItemStatus(
            game.gameGGUID,
            iguid,
            newstatus,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            userid,
            ref retErr);

        // A nonzero ret means success. newstatus itself is not echoed back to the callback.
        if (ret != 0)
        {
            // 成功
            ChangeMallItemStatusCompletion(game, 0, param);
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // The failure padding matches the other background methods, with
            // INT_WAIT_EVENT_TIMEOUT + 200 - elapsed ms when elapsed is below
            // INT_WAIT_EVENT_TIMEOUT.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            ChangeMallItemStatusCompletion(game, retErr, param);
        }
    }
    static void ChangeMallItemStatusCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status code goes in before dispatch so that the handler reads it.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnChangeMallItemStatusCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the status-change handler under the queue lock.
                game.interThreadQueue.Enqueue(() => OnChangeMallItemStatusCompletionHandler(p, null));
            }
        }
    }
    internal static void GetItemInstanceNumberBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string userid = (string)param.data[2];
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        ret = _webapi_.GetItemInstanceNumber(
            game.gameGGUID,
            iguid,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            userid,
            ref retErr);

        // The returned int is stored before the check, so the callback sees it in data[0] on
        // success and on failure alike.
        param.data[0] = ret;

        // Unlike the other background methods, success here is decided by retErr == 0 rather than
        // by the return value, so a return of 0 with no error is a valid result. The success
        // branch passes retErr, which is 0 there.
        if (retErr == 0)
        {
            // 成功
            GetItemInstanceNumberCompletion(game, retErr, param);
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // A fast failure is padded until about INT_WAIT_EVENT_TIMEOUT + 200 ms after start, as
            // in the other requests.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // The same retErr is reported, now nonzero, alongside the value in data[0].
            GetItemInstanceNumberCompletion(game, retErr, param);
        }
    }
    static void GetItemInstanceNumberCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // code receives retErr in both branches, because the success branch also passes retErr.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnGetItemInstanceNumberCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the instance-number handler under the queue lock.
                game.interThreadQueue.Enqueue(() => OnGetItemInstanceNumberCompletionHandler(p, null));
            }
        }
    }
    internal static void SetItemClassAttributeBackground(object s)
    {
        _InternalCallEventArgs_ param = (_InternalCallEventArgs_)s;
        // The method reads only slots [0] to [3]. There is no poid or userid form for class
        // attributes.
        NorvefenGame game = (NorvefenGame)param.data[0];
        string iguid = (string)param.data[1];
        string attrKey = (string)param.data[2];
        string attrValue = (string)param.data[3];
        int retErr = 0;
        long start_time;
        int ret;
        int elapsed_time;

        start_time = System.DateTime.Now.Ticks;

        // Like SetItemInstanceAttribute, this call passes omisAk3 and omisAk4oct as separate
        // arguments in addition to the combined omisAk value.
        ret = _webapi_.SetItemClassAttribute(
            game.gameGGUID,
            iguid,
            attrKey, attrValue,
            game.omisSrv, game.omisSsn,
            game.omisAk1 + game.omisAk2 + game.omisAk3f + game.omisAk4f,
            game.omisAk3, game.omisAk4oct,
            ref retErr);

        // A nonzero ret is success. Only the code, 0 here, reaches the callback.
        if (ret != 0)
        {
            // 成功
            SetItemClassAttributeCompletion(game, 0, param);
        }
        else
        {
            // 失敗 最低2.2秒は待つ
            elapsed_time = (int)System.TimeSpan.FromTicks(System.DateTime.Now.Ticks - start_time).TotalMilliseconds;
            // A fast failure sleeps INT_WAIT_EVENT_TIMEOUT + 200 - elapsed ms, so a 1000 ms
            // failure waits INT_WAIT_EVENT_TIMEOUT - 800 ms.
            if (elapsed_time < _Const_.INT_WAIT_EVENT_TIMEOUT)
            {
                System.Threading.Thread.Sleep(_Const_.INT_WAIT_EVENT_TIMEOUT + 200 - elapsed_time);
            }

            // retErr from the web call is the status the callback receives.
            SetItemClassAttributeCompletion(game, retErr, param);
        }
    }
    static void SetItemClassAttributeCompletion(NorvefenGame game, int code, _InternalCallEventArgs_ p)
    {
        // The status is set before the handler is scheduled on either route.
        p.code = code;

        if (!game.UsePseudoSTA)
        {
            // ガジェットの動作スレッドをSTAに固定できる実行環境では、
            // ArcaletGameクラスの所属するメインスレッドにメッセージを送る方式でCompletionのコールバック関数を呼び出す
            game.launcher.Post((o) => OnSetItemClassAttributeCompletionHandler(p, null), null);
        }
        else
        {
            // ガジェットの動作スレッドをSTAに固定できない実行環境では、
            // GetMessages/WaitMessagesメソッドを呼び出し時に同期的にCompletionのコールバック関数を呼び出す
            lock (game.interThreadQueue)
            {
                // This enqueues the class-attribute handler under the same lock as every other
                // completion step.
                game.interThreadQueue.Enqueue(() => OnSetItemClassAttributeCompletionHandler(p, null));
            }
        }
    }
}
