using System.Collections.Generic;

public class TodoSettings {
	public System.Collections.Generic.List<TodoReward> rewards;

	public System.Collections.Generic.List<TodoRewardHint> rewardHints;
}

public class TodoReward {
	public int points;
	public System.Collections.Generic.List<Tanks.Bonus> rewards;
}

public class TodoRewardHint {
	public string name;
	public System.Collections.Generic.List<Tanks.Bonus> rewards;
}
