/*
 * Server reply to an item use; data is the int-keyed buffer that on-use handlers read.
 */
using System.Collections.Generic;

public class ItemUseRequestResult
{
	public Dictionary<int, string> data;
}
