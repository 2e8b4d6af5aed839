/*
 * Draws floating damage or shield labels over world positions with IMGUI. Callers add content
 * through the static ui instance set in Awake. Each entry lives 1.5 seconds from creation, drifts
 * upward on each OnGUI pass, and is removed once expired. Start takes the damage style from the
 * skin and sizes its font by screen height.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Tanks
{
    [Serializable]
    public class DamageContent
    {
        public GUIContent content;

        public float maxShowTime;

        public float x;

        public float y;

        public Vector3 damagePosition;

        public DamageContent(GUIContent cont, Vector3 pos)
        {
            content = cont;
            damagePosition = pos;
            maxShowTime = Time.time + 1.5f;
            y = 0f;
        }
    }

    public class UI : MonoBehaviour
    {
        public Texture2D shieldTex;

        public GUISkin skin;

        public static UI ui;

        private GUIStyle style;

        private List<DamageContent> damageText = new List<DamageContent>();

        private void Awake()
        {
            ui = this;
            if (Heap.isDev && Heap.GameMode == _GameMode.Multi)
            {
                SuperAdmin.ShowPhotonStats();
            }
        }

        private void Start()
        {
            style = skin.GetStyle("damage");
            // Screens up to 768 pixels high get size 20, taller ones 36.
            style.fontSize = ((Screen.height <= 768) ? 20 : 36);
            Application.runInBackground = true;
        }

        private void OnGUI()
        {
            GUI.depth = 100;
            GUI.skin = skin;
            if (damageText.Count > 0)
            {
                onGUIShowDamage();
            }
        }

        private void onGUIShowDamage()
        {
            for (int i = 0; i < damageText.Count; i++)
            {
                DamageContent damageContent = damageText[i];
                if (damageContent != null)
                {
                    Vector3 screenPosition = Camera.main.WorldToScreenPoint(damageContent.damagePosition);
                    if (damageContent.maxShowTime > Time.time)
                    {
                        // GUI y grows downward while screen y grows upward, hence Screen.height
                        // minus y; the 100-wide rect is centred on the point.
                        GUI.Label(new Rect(screenPosition.x - 50f, (float)Screen.height - screenPosition.y + damageContent.y, 100f, 25f), damageContent.content, style);
                        // The label rises 0.2 pixels per OnGUI call, so its speed follows how
                        // often OnGUI runs.
                        damageContent.y -= 0.2f;
                        continue;
                    }
                    damageText.RemoveAt(i);
                    // Stepping back keeps the next entry from being skipped after RemoveAt shifts
                    // the list.
                    i--;
                }
            }
        }

        public void AddShieldContent(Vector3 position)
        {
            addToDamageContent(new GUIContent(ui.shieldTex), position);
        }

        public void addToDamageContent(GUIContent damageContent, Vector3 position)
        {
            damageText.Add(new DamageContent(damageContent, position));
        }
    }
}
