/*
 * Builds 8-byte channel subscribe and unsubscribe frames and writes them to a NetworkStream, and
 * keeps a lock-guarded list of channel nodes. _ChannelList_ re-sorts Head by channelId on every
 * add so that Find can binary-search it. Removal by id calls Find repeatedly until no node with
 * that id remains.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Sockets;


public class waitEvent {}
public class QElement {
	internal waitEvent waitEvt;
	internal string url;
	internal byte[] response;
	internal string error;
	internal string responseText;
	internal byte[] postData;
}
	

internal class _OmisChannel_ {
	internal static void SubscribeChannel(NetworkStream s,int ch) {
		
		// Frame layout: bytes 0-1 hold the type, bytes 2-3 the subtype and bytes 4 onward the
		// channel id from Int32ToBytes; it is sent in one Write call.
		byte[] l = new byte[8] ;
		byte[] type = new byte[] {0x08, 0x00}; 
		byte[] subtype = new byte[] {0x10,0x00}; 
		byte[] headch = _NorvefenCodec_.Int32ToBytes(ch);
		type.CopyTo(l, 0);
		subtype.CopyTo(l, 2);
		headch.CopyTo(l, 4);
		s.Write(l, 0, l.Length);
	}
	internal static void UnsubscribeChannel(NetworkStream s,int ch) {
		
		byte[] l = new byte[8] ;
		byte[] type = new byte[] {0x08, 0x00}; 
		// The frame is the same as SubscribeChannel's except for the subtype bytes.
		byte[] subtype = new byte[] {0x11,0x00}; 
		byte[] headch = _NorvefenCodec_.Int32ToBytes(ch);
		type.CopyTo(l, 0);
		subtype.CopyTo(l, 2);
		headch.CopyTo(l, 4);
		s.Write(l, 0, l.Length);
	}
}

internal class _ChannelNode_ {	
	internal int channelId;
	internal object channelObj;
	internal bool channelExt;
	internal _ChannelNode_(int sid, object o, bool b) {
		channelId = sid;
		channelObj = o;
		channelExt = b;
	}
}

/// <summary>
/// Orders nodes by ascending channelId; Find passes it to BinarySearch, which needs the same order
/// that Head.Sort produces.
/// </summary>
internal class _ChannelNodeComparer_ : IComparer<_ChannelNode_> {
	public int Compare(_ChannelNode_ x, _ChannelNode_ y) {
		return x.channelId - y.channelId;
	}
}
internal class _ChannelList_ {
	List<_ChannelNode_> Head;
	object lockChannelList;
	_ChannelNodeComparer_ channelNodeComparer;
	
	internal _ChannelList_() {
		Head = new List<_ChannelNode_>();
		lockChannelList = new object();
		channelNodeComparer = new _ChannelNodeComparer_();
	}
	internal int CompasionNode(_ChannelNode_ a, _ChannelNode_ b) {
		return a.channelId - b.channelId;
	}
	internal void AddNode(int sid, object o, bool b) {
		_ChannelNode_ node = new _ChannelNode_(sid, o, b);
		// On multi-thread, the operations of read and writing here is not atomic.
		lock(lockChannelList) {
			Head.Add(node);
			// Re-sorting after every add keeps Head ordered by channelId, which is the
			// precondition for BinarySearch in Find.
			Head.Sort( delegate (_ChannelNode_ x, _ChannelNode_ y) {return x.channelId - y.channelId;}
			);
		}
	}
	internal void RemoveNode(_ChannelNode_ node) {
		lock(lockChannelList) {
			Head.Remove(node);
		}
	}
	internal void RemoveAllNode() {
		lock(lockChannelList) {
			Head.Clear();
		}
	}
	internal void RemoveNode(int sid) {
		_ChannelNode_ node;
		// Loops because duplicate ids can be added; each pass removes one match and stops when
		// Find returns null.
		while(true) {
			node = Find(sid);
			if (node == null)
				return;
			lock(lockChannelList) {
				RemoveNode(node);	
			}
		}
	}
	/// <summary>
	/// A linear scan that returns the first node with the id and does not rely on the sort order.
	/// </summary>
	internal _ChannelNode_ _Find(int sid) {
		lock(lockChannelList) {
			foreach(_ChannelNode_ n in Head) {
				if (n.channelId == sid) {
					return n;
				}
			}
		}
		return null;
	}
	internal _ChannelNode_ Find(int sid) {
		int index;
		// A probe node carrying only the id to look for; BinarySearch returns a negative index
		// when no node matches.
		_ChannelNode_ n = new _ChannelNode_(sid, null, false);
		// On multi-thread, the operations of read and writing here is not atomic.
		lock(lockChannelList) {
			index = Head.BinarySearch(n, channelNodeComparer);
		}
		if (index < 0)
			return null;
		return Head[index];
	}
}
