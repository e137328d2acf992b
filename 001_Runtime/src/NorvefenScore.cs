/// <summary>
/// Static entry points that submit scores and query player scores, leaderboards and ranks for a
/// NorvefenGame, each forwarding its arguments to the matching _Score_ method. Most operations come
/// in three forms: one with no player argument, one taking an int poid, and an su-prefixed one
/// taking a string userid, all passing the same remaining arguments in the same order. Every method
/// first checks game.completionCode and, when it is nonzero, fails at once through the callback
/// instead of forwarding. Query overloads that omit num or orderby fill in 0 for them. Results are
/// reported only through the OnCallCompletion or OnCallCompletionWithData callback with the
/// caller's token.
/// </summary>
public class NorvefenScore
{
    // Record LeaderBoard

    public static void CommitLeaderBoard( NorvefenGame game, string lguid, int tag, string score, OnCallCompletion cb, object token )
    {
        // A nonzero completionCode stops the call here: the callback runs synchronously with -1
        // and the caller's token, and _Score_ is never called. Every method in this class opens
        // with this same check, so the callback can fire before the method returns.
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, lguid, tag, score, cb, token );
    }

    /// <summary>
    /// Same submission, with an int poid placed between game and lguid.
    /// </summary>
    public static void CommitLeaderBoard( NorvefenGame game, int poid, string lguid, int tag, string score, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, poid, lguid, tag, score, cb, token );
    }
    /// <summary>
    /// The su form takes a string userid where the poid form takes an int, and forwards it in the
    /// same position.
    /// </summary>
    public static void suCommitLeaderBoard( NorvefenGame game, string userid, string lguid, int tag, string score, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, userid, lguid, tag, score, cb, token );
    }


    /// <summary>
    /// Overloads with a note string add it after the score and pass it through untouched.
    /// </summary>
    public static void CommitLeaderBoard( NorvefenGame game, string lguid, int tag, string score, string note, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, lguid, tag, score, note, cb, token );
    }

    public static void CommitLeaderBoard( NorvefenGame game, int poid, string lguid, int tag, string score, string note, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, poid, lguid, tag, score, note, cb, token );
    }
    public static void suCommitLeaderBoard( NorvefenGame game, string userid, string lguid, int tag, string score, string note, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.CommitLeaderBoard(game, userid, lguid, tag, score, note, cb, token );
    }


    // Record PlayerScore

    public static void RecordPlayerScore( NorvefenGame game, int tag, string score, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.RecordPlayerScore(game, tag, score, cb, token );
    }

    public static void RecordPlayerScore( NorvefenGame game, int poid, int tag, string score, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.RecordPlayerScore(game, poid, tag, score, cb, token );
    }
    public static void suRecordPlayerScore( NorvefenGame game, string userid, int tag, string score, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
            return;
        }

        _Score_.RecordPlayerScore(game, userid, tag, score, cb, token );
    }


    // Query PlayerScore

    public static void GetPlayerScore( NorvefenGame game, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token )
    {
        // Query methods report failure as -1 with null data, so a callback must not read data when
        // the code is -1.
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        // Overloads without num always send 0 in its place.
        _Score_.GetPlayerScore(game, tag, orderby, order, startDate, endDate, 0/*ignore num*/,  cb, token );
    }

    /// <summary>
    /// In num overloads, num comes after token, which keeps them distinct from overloads whose last
    /// parameters are cb and token.
    /// </summary>
    public static void GetPlayerScore( NorvefenGame game, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerScore(game, tag, orderby, order, startDate, endDate, num, cb, token );
    }

    public static void GetPlayerScore( NorvefenGame game, int poid, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerScore(game, poid, tag, orderby, order, startDate, endDate, 0/*ignore num*/,  cb, token );
    }
    /// <summary>
    /// userid form of the query without num, forwarding 0 as num like the poid and plain forms.
    /// </summary>
    public static void suGetPlayerScore( NorvefenGame game, string userid, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerScore(game, userid, tag, orderby, order, startDate, endDate, 0/*ignore num*/,  cb, token );
    }


    public static void GetPlayerScore( NorvefenGame game, int poid, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerScore(game, poid, tag, orderby, order, startDate, endDate, num, cb, token );
    }
    /// <summary>
    /// userid form that forwards the caller's num unchanged.
    /// </summary>
    public static void suGetPlayerScore( NorvefenGame game, string userid, int tag, int orderby, int order, string startDate, string endDate, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerScore(game, userid, tag, orderby, order, startDate, endDate, num, cb, token );
    }


    // Query LeaderBoard

    public static void GetLeaderBoard( NorvefenGame game, string lguid, int type, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, lguid, type, 0/*ignore orderby*/, ex, 0/*ignore num*/, cb, token );
    }

    /// <summary>
    /// Same as the overload above, but the caller's num is forwarded instead of 0.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, string lguid, int type, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, lguid, type, 0/*ignore orderby*/, ex, num, cb, token );
    }

    /// <summary>
    /// The int poid before lguid separates this overload from the orderby form, which begins with a
    /// string lguid.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, int poid, string lguid, int type, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, poid, lguid, type, 0/*ignore orderby*/, ex, 0/*ignore num*/, cb, token );
    }
    public static void suGetLeaderBoard( NorvefenGame game, string userid, string lguid, int type, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, userid, lguid, type, 0/*ignore orderby*/, ex, 0/*ignore num*/, cb, token );
    }


    public static void GetLeaderBoard( NorvefenGame game, int poid, string lguid, int type, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, poid, lguid, type, 0/*ignore orderby*/, ex, num, cb, token );
    }
    public static void suGetLeaderBoard( NorvefenGame game, string userid, string lguid, int type, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetLeaderBoard(game, userid, lguid, type, 0/*ignore orderby*/, ex, num, cb, token );
    }


    /// <summary>
    /// Overloads taking orderby accept only 0, 1 or 2 and replace any other value with 0 before
    /// forwarding.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        // Worked example: orderby 2 passes through as 2, while orderby 5 or -1 becomes 0. ex and
        // num are never checked.
        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, lguid, type, orderby, ex, 0/*ignore num*/, cb, token );
    }

    /// <summary>
    /// Combines the orderby check with a caller-supplied num.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, lguid, type, orderby, ex, num, cb, token );
    }

    /// <summary>
    /// poid form of the orderby query, applying the same 0 to 2 check.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, int poid, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, poid, lguid, type, orderby, ex, 0/*ignore num*/, cb, token );
    }
    /// <summary>
    /// userid form of the orderby query, applying the same check and sending 0 as num.
    /// </summary>
    public static void suGetLeaderBoard( NorvefenGame game, string userid, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, userid, lguid, type, orderby, ex, 0/*ignore num*/, cb, token );
    }


    /// <summary>
    /// poid form with both orderby and num supplied.
    /// </summary>
    public static void GetLeaderBoard( NorvefenGame game, int poid, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, poid, lguid, type, orderby, ex, num, cb, token );
    }
    /// <summary>
    /// userid form with both orderby and num supplied; orderby is checked the same way.
    /// </summary>
    public static void suGetLeaderBoard( NorvefenGame game, string userid, string lguid, int type, int orderby, int ex, OnCallCompletionWithData cb, object token, int num )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        if(orderby != 0 && orderby != 1 && orderby != 2)
        {
            // default
            orderby = 0;
        }

        _Score_.GetLeaderBoard(game, userid, lguid, type, orderby, ex, num, cb, token );
    }


    // Query playerRank

    public static void GetPlayerRank( NorvefenGame game, string lguid, int type, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerRank(game, lguid, type, cb, token );
    }

    /// <summary>
    /// userid is placed before lguid, then forwarded with type, cb and token in the same order.
    /// </summary>
    public static void suGetPlayerRank( NorvefenGame game, string userid, string lguid, int type, OnCallCompletionWithData cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, null, token );
            return;
        }

        _Score_.GetPlayerRank(game, userid, lguid, type, cb, token );
    }

    
}
