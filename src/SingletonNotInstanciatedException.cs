/*
 * Exception for a Singleton<T> type whose default message names T, and which exposes that type.
 */
using System;

public class SingletonNotInstanciatedException<T> : Exception where T : Singleton<T>, new()
{
	public SingletonNotInstanciatedException () : base(typeof(T).Name + " must be instanciated in scene.")
	{}

	public SingletonNotInstanciatedException (string msg) : base (msg)
	{}

	public Type SingletonType
	{
		get
		{
			return typeof(T);
		}
	}

}
