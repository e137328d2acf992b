/// <summary>
/// Lazily creates one shared _Global_ under a lock on its type, and every caller gets that same
/// instance, whose InDotNetEnvironment flag starts false.
/// </summary>
internal sealed class _Global_
{
    private static _Global_ _context;

    public bool InDotNetEnvironment;

    public static _Global_ instance
    {
        get
        {
            lock (typeof(_Global_))
            {
                if (_context == null)
                {

                    _context = new _Global_();

                }
            }
            return _context;
        }
    }
}
