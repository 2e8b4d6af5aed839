/*
 * Upgrade configuration: tank type and tier, per-type stat values, and resource and gold costs.
 */
using System.Collections.Generic;
using Tanks;

public class UpgradeConfig
{
	public int id;
	public TankType type;
	public int tier;
	public List<DataHolder<UpgradeType, float>> upgrades;
	public int components;
	public int parts;
	public int money;
	public double goldPerMinute;
}
