/// <summary>
/// Lazily created shared instance, guarded by a lock on its type, holding two flags, IsComfirmed
/// and UsePSTA, that the constructor sets to false.
/// </summary>
internal sealed class _ThreadModel_
{
    private static _ThreadModel_ _context;

    public bool IsComfirmed;
    public bool UsePSTA;
    public _ThreadModel_()
    {
        IsComfirmed = false;
        UsePSTA = false;
    }
    public static _ThreadModel_ instance
    {
        get
        {
            lock (typeof(_ThreadModel_))
            {
                if (_context == null)
                {
                    _context = new _ThreadModel_();
                }
            }
            return _context;
        }
    }
}
