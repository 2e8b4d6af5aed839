/*
 * Records a wound on one crew member for one user over a span of time. The wound's type and the
 * crew skills it blocks are held in the single integer skillsDisabled. All skill checks and
 * changes go through Query.HasFlag and Query.AddFlag on that integer.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class BattleWound
	{
        public int id;
        public int user;
        public int crew;
        public WoundType type;
		public double timeStart;
		public double timeEnd;
        public int skillsDisabled;
        /// <summary>
        /// No constructor sets this field, so it stays false unless the caller assigns it.
        /// </summary>
        public bool isNewWound;

        public BattleWound () 
		{
		}

        public BattleWound (int id, int user, int crew, WoundType type, double timeStart, double timeEnd, int skillsDisabled)
        {
            this.id = id;
            this.user = user;
            this.crew = crew;
            this.type = type;
            this.timeStart = timeStart;
            this.timeEnd = timeEnd;
            this.skillsDisabled = skillsDisabled;
        }

	    /// <summary>
	    /// Builds a wound with only a type and skills. The id, user, crew and times stay at zero.
	    /// </summary>
	    public BattleWound(WoundType type, int skillsDisabled)
	    {
	        this.type = type;
	        this.skillsDisabled = skillsDisabled;
	    }

	    /// <summary>
	    /// Checks only skill numbers 1 through 4, in that order. A skill outside that range that
	    /// was added to skillsDisabled never appears in the list.
	    /// </summary>
	    public List<int> GetDisabledSkills()
		{
		    var result = new List<int>();
			for (var skill = 1; skill <= 4; skill++)
			    if (this.IsSkillDisabled(skill))
			        result.Add(skill);
			return result;
		}

		public bool IsSkillDisabled(int skill)
		{
		    return Query.HasFlag(this.skillsDisabled, skill);
		}

	    public void DisableSkill(int skill)
	    {
	        // AddFlag is called only when the skill is not yet disabled. Disabling a skill again
	        // leaves skillsDisabled as it is.
	        this.skillsDisabled = IsSkillDisabled(skill) ? skillsDisabled : Query.AddFlag(skillsDisabled, skill);
	    }
    }
}
