/*
 * A default crew as the server's static settings describe it: name, nation, price, and for each
 * skill slot the skills a crew of this kind may learn there. Slots are numbered as in UserCrew:
 * 1-5 the common skills, 6 the elite skill; a slot's first id is its default skill.
 */
using System.Collections.Generic;

namespace Tanks
{
    public class Crew
    {
        public const int EliteSkillIndex = 6;

        public int id;
        public string name;
        public UnitSide side;
        public int money;
        public int gold;

        public int eliteSkillId;
        public int eliteSkillId2;
        public int eliteSkillid3;

        public int skillId1;
        public int skillId2;
        public int skillId3;
        public int skillId4;
        public int skillId5;
        public int skillId1b;
        public int skillId1c;
        public int skillId2b;
        public int skillId2c;
        public int skillId4b;
        public int skillId4c;
        public int skillId5b;
        public int skillId5c;

        public bool IsElite()
        {
            return eliteSkillId > 0;
        }

        /// <summary>
        /// The skill ids each slot allows, keyed by slot number; ids of 0 (no skill) are left out.
        /// </summary>
        public Dictionary<int, List<int>> GetSkillData()
        {
            var data = new Dictionary<int, List<int>>();
            data.Add(1, Skills(skillId1, skillId1b, skillId1c));
            data.Add(2, Skills(skillId2, skillId2b, skillId2c));
            data.Add(3, Skills(skillId3));
            data.Add(4, Skills(skillId4, skillId4b, skillId4c));
            data.Add(5, Skills(skillId5, skillId5b, skillId5c));
            data.Add(EliteSkillIndex, Skills(eliteSkillId, eliteSkillId2, eliteSkillid3));
            return data;
        }

        public bool IsValidSkill(int skillIndex, int skillId)
        {
            List<int> skills;
            return GetSkillData().TryGetValue(skillIndex, out skills) && skills.Contains(skillId);
        }

        private static List<int> Skills(params int[] ids)
        {
            var list = new List<int>();
            foreach (int id in ids)
            {
                if (id > 0)
                {
                    list.Add(id);
                }
            }
            return list;
        }
    }
}
