/// <summary>
/// Passes in-app purchase and billing data for a game, together with the caller's callback and
/// token, to the matching _Shop_ method.
/// </summary>
public class NorvefenShop
{
    static public void CommitInAppPurchase( NorvefenGame game, string iguid, int type, string receipt, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
        }

        _Shop_.CommitInAppPurchase(game, iguid, type, receipt, cb, token );
    }

    /// <summary>
    /// The billing path also carries a signature string and an integer keyId along with the
    /// receipt.
    /// </summary>
    static public void CommitInAppBilling( NorvefenGame game, string iguid, int type, string receipt, string signature, int keyId, OnCallCompletion cb, object token )
    {
        if( game.completionCode != 0)
        {
            cb( -1, token );
        }

        _Shop_.CommitInAppBilling(game, iguid, type, receipt, signature, keyId, cb, token );
    }
}
