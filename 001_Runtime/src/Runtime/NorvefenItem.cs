/*
 * Static entry points that forward item requests to _Item_. Every public method first checks
 * game.completionCode. When it is nonzero, the callback runs at once with -1, a null or 0 data
 * value and the caller's token, and _Item_ is never reached. Otherwise the arguments, callback and
 * token go to the matching _Item_ overload. Overloads that take arrays first flatten them with
 * FormatAttrString: iguid lists are joined with commas, and attribute names and values are joined
 * with the U+001E record separator. Most methods prefixed su take a userid string and pass it to
 * _Item_ right after game.
 */
using System;
using UnityEngine;

public class NorvefenItem
{

    #region item interface methods
    /// <summary>
    /// With no iguid or poid, only the game, callback and token reach _Item_.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, cb, token);
    }

    /// <summary>
    /// autonew is fixed to false here; the overload with a bool autonew lets the caller choose.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, iguid, false, cb, token);
    }

    public static void GetItemInstance(NorvefenGame game, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, iguid, autonew, cb, token);
    }

    /// <summary>
    /// The iguids are sent as one comma-joined string with autonew false. For example, {"a1","b2"}
    /// becomes "a1,b2".
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, string[] iguidArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string iguidString = "";
        FormatAttrString(iguidArray, ref iguidString, ",");
        _Item_.GetItemInstance(game, iguidString, false, cb, token);
    }

    public static void GetItemInstance(NorvefenGame game, int poid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, poid, cb, token);
    }

    /// <summary>
    /// The userid goes to the four-argument string overload of _Item_.GetItemInstance with no
    /// autonew flag, whereas the single-iguid overload above passes an explicit false.
    /// </summary>
    public static void suGetItemInstance(NorvefenGame game, string userid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, userid, cb, token);
    }

    /// <summary>
    /// Same lookup scoped by poid, with autonew fixed to false.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, int poid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, poid, iguid, false, cb, token);
    }

    public static void suGetItemInstance(NorvefenGame game, string userid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, userid, iguid, false, cb, token);
    } 

    /// <summary>
    /// Scoped by poid, and the caller chooses autonew.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, int poid, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, poid, iguid, autonew, cb, token);
    }

    public static void suGetItemInstance(NorvefenGame game, string userid, string iguid, bool autonew, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstance(game, userid, iguid, autonew, cb, token);
    }

    /// <summary>
    /// The iguids are comma-joined for the given poid, so {"x","y"} is sent as "x,y" with autonew
    /// false.
    /// </summary>
    public static void GetItemInstance(NorvefenGame game, int poid, string[] iguidArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string iguidString = "";
        FormatAttrString(iguidArray, ref iguidString, ",");
        _Item_.GetItemInstance(game, poid, iguidString, false, cb, token);
    }

    /// <summary>
    /// Same comma joining as the poid version, but scoped by userid.
    /// </summary>
    public static void suGetItemInstance(NorvefenGame game, string userid, string[] iguidArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string iguidString = "";
        FormatAttrString(iguidArray, ref iguidString, ",");
        _Item_.GetItemInstance(game, userid, iguidString, false, cb, token);
    } 

    /// <summary>
    /// The int option goes straight through, while the iguid overloads put a fixed 0 in that int
    /// slot instead.
    /// </summary>
    public static void GetItemClass(NorvefenGame game, int option, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemClass(game, option, cb, token);
    }

    public static void GetItemClass(NorvefenGame game, int poid, int option, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemClass(game, poid, option, cb, token);
    }

    public static void GetItemClass(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemClass(game, 0, iguid, cb, token);
    }

    /// <summary>
    /// The call becomes (poid, 0, iguid), so the fixed 0 sits between poid and iguid.
    /// </summary>
    public static void GetItemClass(NorvefenGame game, int poid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemClass(game, poid, 0, iguid, cb, token);
    }

    /// <summary>
    /// The iguids are comma-joined, for example {"x","y"} into "x,y", and sent after the same fixed
    /// 0.
    /// </summary>
    public static void GetItemClass(NorvefenGame game, string[] iguidArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string iguidString = "";
        FormatAttrString(iguidArray, ref iguidString, ",");
        _Item_.GetItemClass(game, 0, iguidString, cb, token);
    }

    public static void GetItemClass(NorvefenGame game, int poid, string[] iguidArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string iguidString = "";
        FormatAttrString(iguidArray, ref iguidString, ",");
        _Item_.GetItemClass(game, poid, 0, iguidString, cb, token);
    }

    /// <summary>
    /// Unlike the lookups, the failure path here passes 0 as the data value, not null.
    /// </summary>
    public static void NewItemInstance(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, 0, token); return; }
        _Item_.NewItemInstance(game, iguid, cb, token);
    }

    public static void NewItemInstance(NorvefenGame game, int poid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, 0, token); return; }
        _Item_.NewItemInstance(game, poid, iguid, cb, token);
    }

    public static void suNewItemInstance(NorvefenGame game, string userid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, 0, token); return; }
        _Item_.NewItemInstance(game, userid, iguid, cb, token);
    }

    /// <summary>
    /// A single name and value pair is forwarded unchanged together with id.
    /// </summary>
    public static void SetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string attrName, string attrValue, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.SetItemInstanceAttribute(game, iguid, id, attrName, attrValue, cb, token);
    }

  public static void SetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string attrName, string attrValue, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.SetItemInstanceAttribute(game, poid, iguid, id, attrName, attrValue, cb, token);
    }

    public static void suSetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string attrName, string attrValue, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.SetItemInstanceAttribute(game, userid, iguid, id, attrName, attrValue, cb, token);
    }

    /// <summary>
    /// Names and values are paired by index and joined with U+001E, then sent as one pair of
    /// strings. For example, names {"hp","mp"} and values {"10","5"} become "hp" U+001E "mp" and
    /// "10" U+001E "5".
    /// </summary>
    public static void SetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string[] attrNameArray, string[] attrValueArray, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        string attrName = "";
        string attrValue = "";
        FormatAttrString(attrNameArray, attrValueArray, ref attrName, ref attrValue);
        _Item_.SetItemInstanceAttribute(game, iguid, id, attrName, attrValue, cb, token);
    }

  public static void SetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string[] attrNameArray, string[] attrValueArray, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        string attrName = "";
        string attrValue = "";
        FormatAttrString(attrNameArray, attrValueArray, ref attrName, ref attrValue);
        _Item_.SetItemInstanceAttribute(game, poid, iguid, id, attrName, attrValue, cb, token);
    }

    public static void suSetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string[] attrNameArray, string[] attrValueArray, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        string attrName = "";
        string attrValue = "";
        FormatAttrString(attrNameArray, attrValueArray, ref attrName, ref attrValue);
        _Item_.SetItemInstanceAttribute(game, userid, iguid, id, attrName, attrValue, cb, token);
    }

    //internal method
    private static void FormatAttrString(string[] attrNameArray, string[] attrValueArray, ref string attrName, ref string attrValue)
    {
        // Pairs past the end of the shorter array are dropped: names {"a","b","c"} with values
        // {"1","2"} give "a" U+001E "b" and "1" U+001E "2". Empty arrays leave both refs as passed
        // in. Any exception, including one from a null array, is caught and discarded, so the
        // caller goes on with whatever was built so far.
        try
        {
            int length = attrNameArray.Length;
            if (length > attrValueArray.Length)
            {
                length = attrValueArray.Length;
            }
            for (int i = 0; i < length; i++)
            {
                // The first pair assigns rather than appends, so there is no leading separator and
                // the caller's initial value is replaced.
                if (i == 0)
                {
                    attrName = attrNameArray[i];
                    attrValue = attrValueArray[i];
                }
                else
                {
                    //ASCII RS RECORD SEPARATOR
                    attrName += "\u001e" + attrNameArray[i];
                    attrValue += "\u001e" + attrValueArray[i];
                }
            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// Joins one array with the separator sp, so {"a","b","c"} with "," gives "a,b,c". An empty
    /// array leaves attrName untouched, and exceptions such as one from a null array are swallowed.
    /// </summary>
    private static void FormatAttrString(string[] attrNameArray, ref string attrName, string sp)
    {
        try
        {
            int length = attrNameArray.Length;
            for (int i = 0; i < length; i++)
            {
                if (i == 0)
                {
                    attrName = attrNameArray[i];
                }
                else
                {
                    attrName += sp + attrNameArray[i];
                }
            }
        }
        catch (Exception)
        {

        }

    }

    /// <summary>
    /// A single name is sent with a trailing flag of 0, while the array overloads send RS-joined
    /// names with 1.
    /// </summary>
    public static void GetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string attrName, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstanceAttribute(game, iguid, id, attrName, cb, token, 0);
    }

    public static void GetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string attrName, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstanceAttribute(game, poid, iguid, id, attrName, cb, token, 0);
    }

    public static void suGetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string attrName, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstanceAttribute(game, userid, iguid, id, attrName, cb, token, 0);
    } 

    /// <summary>
    /// Names are joined with U+001E instead of commas, so {"hp","mp"} becomes "hp" U+001E "mp",
    /// passed with flag 1.
    /// </summary>
    public static void GetItemInstanceAttribute(NorvefenGame game, string iguid, int id, string[] attrNameArray, OnCallCompletionWithData cb, object token)
    {

        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string attrName = "";
        FormatAttrString(attrNameArray, ref attrName, "\u001e");
        _Item_.GetItemInstanceAttribute(game, iguid, id, attrName, cb, token, 1);
    }

    public static void GetItemInstanceAttribute(NorvefenGame game, int poid, string iguid, int id, string[] attrNameArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string attrName = "";
        FormatAttrString(attrNameArray, ref attrName, "\u001e");
        _Item_.GetItemInstanceAttribute(game, poid, iguid, id, attrName, cb, token, 1);
    }

    public static void suGetItemInstanceAttribute(NorvefenGame game, string userid, string iguid, int id, string[] attrNameArray, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        string attrName = "";
        FormatAttrString(attrNameArray, ref attrName, "\u001e");
        _Item_.GetItemInstanceAttribute(game, userid, iguid, id, attrName, cb, token, 1);
    }

    /// <summary>
    /// The iguid and id are forwarded as given, and the result comes back only as a code through
    /// cb.
    /// </summary>
    public static void DeleteItemInstance(NorvefenGame game, string iguid, int id, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.DeleteItemInstance(game, iguid, id, cb, token);
    }

    public static void DeleteItemInstance(NorvefenGame game, int poid, string iguid, int id, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.DeleteItemInstance(game, poid, iguid, id, cb, token);
    }

    public static void suDeleteItemInstance(NorvefenGame game, string userid, string iguid, int id, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.DeleteItemInstance(game, userid, iguid, id, cb, token);
    }

    /// <summary>
    /// type and iguid are forwarded unchanged, and the data from _Item_ reaches the caller through
    /// cb.
    /// </summary>
    public static void GetMallURL(NorvefenGame game, int type, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetMallURL(game, type, iguid, cb, token);
    }


    public static void ResetMallItemStatus(NorvefenGame game, string iguid, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.ResetMallItemStatus(game, iguid, cb, token);
    }

    public static void suResetMallItemStatus(NorvefenGame game, string userid, string iguid, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.ResetMallItemStatus(game, userid, iguid, cb, token);
    }

    /// <summary>
    /// The status value is forwarded without any range check here.
    /// </summary>
    public static void ChangeMallItemStatus(NorvefenGame game, string iguid, int status, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.ChangeMallItemStatus(game, iguid, status, cb, token);
    }

    public static void suChangeMallItemStatus(NorvefenGame game, string userid, string iguid, int status, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.ChangeMallItemStatus(game, userid, iguid, status, cb, token);
    }


    /// <summary>
    /// Only the iguid is forwarded, and the data from _Item_ comes back through cb.
    /// </summary>
    public static void GetItemInstanceNumber(NorvefenGame game, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstanceNumber(game, iguid, cb, token);
    }

    public static void suGetItemInstanceNumber(NorvefenGame game, string userid, string iguid, OnCallCompletionWithData cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, null, token); return; }
        _Item_.GetItemInstanceNumber(game, userid, iguid, cb, token);
    } 

    /// <summary>
    /// Writes a class-level attribute by iguid; unlike most su methods, it takes no userid.
    /// </summary>
    public static void suSetItemClassAttribute(NorvefenGame game, string iguid, string attrName, string attrValue, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        _Item_.SetItemClassAttribute(game, iguid, attrName, attrValue, cb, token);
    }

    /// <summary>
    /// Uses the same record-separator pairing as the instance attribute setters, so extra entries
    /// in the longer array are dropped.
    /// </summary>
    public static void suSetItemClassAttribute(NorvefenGame game, string iguid, string[] attrNameArray, string[] attrValueArray, OnCallCompletion cb, object token)
    {
        if (game.completionCode != 0) { cb(-1, token); return; }
        string attrName = "";
        string attrValue = "";
        FormatAttrString(attrNameArray, attrValueArray, ref attrName, ref attrValue);
        _Item_.SetItemClassAttribute(game, iguid, attrName, attrValue, cb, token);
    }

    #endregion
}
