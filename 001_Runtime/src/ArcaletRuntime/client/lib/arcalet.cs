/*
 * Declares plain holder types for event results, internal call state and send parameters, plus a
 * helper that reports whether Convert.ToDateTime accepts a string, mapping any exception to false.
 */
using System;
using System.Net.Sockets;

public class ArcaletEventArgs : EventArgs {
    public int code, extCode;
    public string desc;
    public object obj;
}

internal class _InternalCallEventArgs_ : EventArgs {
    public int code;
    public object[] data;
    public object callback;
    public object token;
}
internal class _SendDataParams_ {
	internal int channel;
	internal string message;
	internal int cmd;
}


internal class _Lib_ {
	internal static bool IsData(string date) {
		try {
			Convert.ToDateTime(date);
			return true;
		} catch (Exception) {				
			return false;
		}
	}
}
