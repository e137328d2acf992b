/*
 * Lazily created shared holder of the request handle. The first read of instance also builds
 * _PostHeader with a form-urlencoded Content-Type. _NorvefenUWP_ reads that header directly for
 * POSTs, so instance must be read first.
 */
using System;
using System.Collections;
using UnityEngine;
internal sealed class _UWWW_
{
	private static _UWWW_ _context;
	private _uwpHandle_ uwww;
	public static Hashtable _PostHeader;

	public static _UWWW_ instance
	{
		get
		{
			lock (typeof(_UWWW_))
			{
				if (_context == null)
				{
					_context = new _UWWW_();
					_PostHeader = new Hashtable();
					_PostHeader.Add("Content-Type", "application/x-www-form-urlencoded");
				}
			}
			return _context;
		}
	}

	public _uwpHandle_ uwpHandle
	{
		get { return uwww; }
		set { lock (this) { uwww = value; } }
	}
}
