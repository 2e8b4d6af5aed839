/*
 * Serializable record of a handler name and its raw argument string.
 */
using System;

[Serializable]
public class HandlerConfig
{
	public string name;

	public string args;
}
