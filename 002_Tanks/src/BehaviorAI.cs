/*
 * Estimates how a target might be damaged and turns those estimates into behaviour weights.
 * InitTargetState fills four rows of tState with the chances of no, small, serious and fatal
 * damage after one to four shots, and NextTargetState instead reuses those rows as transitions and
 * chains them. ChanceToDestroy and ChanceToDamage read the peak fatal or serious value.
 * ChangeIncentive, AddInterest and LowInterest set incentive and fold each change into
 * extendedIncentive as a running average.
 */
using UnityEngine;

public class BehaviorAI {

    /// <summary>
    /// Thresholds on damage as a fraction of hp; SMALL_DAMAGE, SERIUOS_DAMAGE and FULL_DAMAGE mark
    /// the band edges used by InitTargetState.
    /// </summary>
    private const float NO_DAMAGE = 0.01f;
    private const float SMALL_DAMAGE = 0.2f;
    private const float SERIUOS_DAMAGE = 0.6f;
    private const float FULL_DAMAGE = 0.99f;

    public struct Incentive
    {
        public float Interest; //заинтересованность 

        public float Aggression; //агрессия
        public float Caution; //осторожность
        public float Weakness; //слабость
    }

    public struct TargetState
    {
        public float NoDamage;
        public float SmallDamage;
        public float SeriousDamage;
        public float Dead;

    }



    public Incentive incentive;
    /// <summary>
    /// Smoothed copy of incentive: each update sets a field to the mean of its old value and the
    /// new incentive value, so Aggression 0.3 followed by 0.7 becomes 0.5.
    /// </summary>
    public Incentive extendedIncentive;
    public int counter = 0;

    public TargetState[] tState = new TargetState[4];

    public void InitIncentive()
    {
        incentive.Interest = 1f;
        incentive.Aggression = 0.3f;
        incentive.Caution = 0.4f;
        incentive.Weakness = 0.1f;
        extendedIncentive.Aggression = incentive.Aggression;
        extendedIncentive.Caution = incentive.Caution;
        extendedIncentive.Interest = incentive.Interest;
        extendedIncentive.Weakness = incentive.Weakness;
    }

    /// <summary>
    /// Reads only tState[3], the four-shot row, and leaves Interest untouched.
    /// </summary>
    public void ChangeIncentive()
    {
        incentive.Aggression = tState[3].Dead + tState[3].SeriousDamage;
        incentive.Caution = tState[3].SmallDamage;
        incentive.Weakness = tState[3].NoDamage;

        extendedIncentive.Aggression = (extendedIncentive.Aggression + incentive.Aggression) / 2f;
        extendedIncentive.Caution = (extendedIncentive.Caution + incentive.Caution) / 2f;
        extendedIncentive.Weakness = (extendedIncentive.Weakness + incentive.Weakness) / 2f;
    }

    public void AddInterest()
    {
        // Adds 0.3 and clamps to [0, 1], so 0.9 becomes 1 and stays there on later calls.
        incentive.Interest = Mathf.Clamp01(incentive.Interest + 0.3f);
        extendedIncentive.Interest = (extendedIncentive.Interest + incentive.Interest) / 2f;
    }

    public void LowInterest()
    {
        incentive.Interest = Mathf.Clamp01(incentive.Interest - 0.3f);
        extendedIncentive.Interest = (extendedIncentive.Interest + incentive.Interest) / 2f;
    }

    public void InitTargetState(float armor, float hp, float minDamage, float maxDamage, float penetration, float accuracy)
    {
        // Zero hp returns early and leaves tState as it was.
        if (hp == 0) return;

        

        // Without penetration the target can only be scratched: row i gets NoDamage 1 - 0.03i and
        // SmallDamage 0.03i, so row 3 holds 0.91 and 0.09.
        if (penetration < armor)
        {
            for (int i = 0; i < 4; i++)
            {
                tState[i].NoDamage = 1f - 0.03f * i;
                tState[i].SmallDamage = 0f + 0.03f * i;
                tState[i].SeriousDamage = 0f;
                tState[i].Dead = 0f;
            }
        }
        else
        {
            

            // Half the armor is taken off each damage bound before scaling by shot count and hp.
            float minQuant = (minDamage - armor/2f);
            float maxQuant = (maxDamage - armor/2f);

            for (int i = 0; i < 4; i++)
            {
                int timesSec = i + 1;
                float minDmg = minQuant * (float)timesSec / hp;
                float maxDmg = maxQuant * (float)timesSec / hp;
                if (minDmg > FULL_DAMAGE)
                {
                    tState[i].Dead = accuracy;
                    tState[i].NoDamage = 1f - accuracy;
                    tState[i].SmallDamage = 0f;
                    tState[i].SeriousDamage = 0f;
                    
                    continue;
                }

                // Each d value is accuracy times the share of the [minDmg, maxDmg] range at or
                // above a threshold, and the bands are their differences. Example: armor 20, hp
                // 100, damage 30 to 50, accuracy 0.8 and i = 1 give a range of 0.4 to 0.8, so Dead
                // 0, SeriousDamage 0.4, SmallDamage 0.4 and NoDamage 0.2.
                float dStateDead = accuracy * (1f - Mathf.Clamp01((FULL_DAMAGE - minDmg) / (maxDmg - minDmg)));
                float dStateSSmall = accuracy * (1f - Mathf.Clamp01((SERIUOS_DAMAGE - minDmg) / (maxDmg - minDmg)));
                float dStateSmall = accuracy * (1f - Mathf.Clamp01((SMALL_DAMAGE - minDmg) / (maxDmg - minDmg)));
                float dStateNone = 1f - accuracy;


                tState[i].Dead = dStateDead;
                tState[i].SeriousDamage = dStateSSmall - tState[i].Dead;
                tState[i].SmallDamage = dStateSmall - tState[i].SeriousDamage - tState[i].Dead;
                tState[i].NoDamage = dStateNone;
            }

        }
    }

    /// <summary>
    /// Treats the pre-call rows 0 to 2 as transitions out of no, small and serious damage, with
    /// Dead absorbing. It then rebuilds rows 1 to 3, each from the already updated row before it,
    /// and leaves row 0 unchanged. The Clone keeps the original transition rows readable while
    /// tState is being overwritten.
    /// </summary>
    public void NextTargetState()
    {
        TargetState[] rows = (TargetState[])tState.Clone();
        for (int i = 1; i < 4; i++)
        {
            tState[i].NoDamage =
                tState[i - 1].NoDamage * rows[0].NoDamage +
                tState[i - 1].SmallDamage * rows[1].NoDamage +
                tState[i - 1].SeriousDamage * rows[2].NoDamage;
            tState[i].SmallDamage =
                tState[i - 1].NoDamage * rows[0].SmallDamage +
                tState[i - 1].SmallDamage * rows[1].SmallDamage +
                tState[i - 1].SeriousDamage * rows[2].SmallDamage;
            tState[i].SeriousDamage =
                tState[i - 1].NoDamage * rows[0].SeriousDamage +
                tState[i - 1].SmallDamage * rows[1].SeriousDamage +
                tState[i - 1].SeriousDamage * rows[2].SeriousDamage;
            tState[i].Dead =
                tState[i - 1].NoDamage * rows[0].Dead +
                tState[i - 1].SmallDamage * rows[1].Dead +
                tState[i - 1].SeriousDamage * rows[2].Dead +
                tState[i - 1].Dead;
        }
    }

    /// <summary>
    /// Returns the highest Dead value over the four rows, or 0 when none is positive.
    /// </summary>
    public float ChanceToDestroy()
    {
        float quant = 0f;
        for (int i = 0; i < 4; i++)
        {
            if (quant < tState[i].Dead)
            {
                quant = tState[i].Dead;
            }
        }
        return quant;
    }

    public float ChanceToDamage()
    {
        float quant = 0f;
        for (int i = 0; i < 4; i++)
        {
            if (quant < tState[i].SeriousDamage)
            {
                quant = tState[i].SeriousDamage;
            }
        }
        return quant;
    }

}
