/// <summary>
/// Callback shapes: a result code and the caller's token, optionally with data.
/// </summary>
public delegate void OnCallCompletion( int code, object token );
public delegate void OnCallCompletionWithData( int code, object data, object token );
