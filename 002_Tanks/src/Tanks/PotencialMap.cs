/*
 * A potential field over the battle map, one cell a metre: cells near the player's units are
 * negative (danger, down to -150 at a unit), cells near the computer's own units positive (up to
 * 100), the rest 0. Refresh recomputes it from the units on the field; the AI reads it to choose
 * where to go.
 */
using UnityEngine;

namespace Tanks
{
    public class PotencialMap
    {
        public const int Size = 55;
        public const float DangerPeak = -150f;
        public const float SafePeak = 100f;

        private float[,] potential = new float[Size, Size];

        public void Init()
        {
            potential = new float[Size, Size];
        }

        public void Refresh()
        {
            float[,] next = new float[Size, Size];
            foreach (Tank tank in RTMModel.myTanks)
            {
                Add(next, tank, DangerPeak);
            }
            foreach (Tank tank in RTMModel.allyTanks)
            {
                Add(next, tank, DangerPeak);
            }
            foreach (Tank tank in RTMModel.enemyTanks)
            {
                Add(next, tank, SafePeak);
            }
            potential = next;
        }

        public float GetPotential(Vector3 pos)
        {
            int x = Mathf.RoundToInt(pos.x);
            int z = Mathf.RoundToInt(pos.z);
            if (x < 0 || z < 0 || x >= Size || z >= Size)
            {
                return 0f;
            }
            return potential[x, z];
        }

        // The nearest cell within radius whose potential is negative; the position itself if none.
        public Vector3 GetNearestNegativPotential(Vector3 pos, int radius)
        {
            Vector3 best = pos;
            float bestDist = float.MaxValue;
            int cx = Mathf.RoundToInt(pos.x);
            int cz = Mathf.RoundToInt(pos.z);
            for (int x = Mathf.Max(0, cx - radius); x <= Mathf.Min(Size - 1, cx + radius); x++)
            {
                for (int z = Mathf.Max(0, cz - radius); z <= Mathf.Min(Size - 1, cz + radius); z++)
                {
                    if (potential[x, z] >= 0f)
                    {
                        continue;
                    }
                    float dist = (x - pos.x) * (x - pos.x) + (z - pos.z) * (z - pos.z);
                    if (dist < bestDist && dist <= radius * radius)
                    {
                        bestDist = dist;
                        best = new Vector3(x, pos.y, z);
                    }
                }
            }
            return best;
        }

        // A unit's influence falls off linearly to nothing at the edge of its sight.
        private static void Add(float[,] field, Tank tank, float peak)
        {
            if (tank == null || tank.dead || tank.tower == null)
            {
                return;
            }
            Vector3 pos = tank.tower.thisT.position;
            float radius = Mathf.Max(1f, tank.tower.GetVisibilityR());
            int r = Mathf.CeilToInt(radius);
            int cx = Mathf.RoundToInt(pos.x);
            int cz = Mathf.RoundToInt(pos.z);
            for (int x = Mathf.Max(0, cx - r); x <= Mathf.Min(Size - 1, cx + r); x++)
            {
                for (int z = Mathf.Max(0, cz - r); z <= Mathf.Min(Size - 1, cz + r); z++)
                {
                    float dist = Mathf.Sqrt((x - pos.x) * (x - pos.x) + (z - pos.z) * (z - pos.z));
                    if (dist < radius)
                    {
                        field[x, z] += peak * (1f - dist / radius);
                    }
                }
            }
        }
    }
}
