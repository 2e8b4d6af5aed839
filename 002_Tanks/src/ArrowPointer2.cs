/*
 * Arrow settings with an added string id, serialized like its base.
 */
using System;

[Serializable]
public class ArrowPointer2 : ArrowPointer
{
	public string id;
}
