/*
 * Plain data holder carrying one UserUnit field and no logic of its own.
 */
using Tanks;

public class ChangeRequestResult
{
	public UserUnit unit;
}
