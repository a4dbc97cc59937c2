/*
 * Picks the difficulty's section of the XML tweak data and writes enemy health, damage, speed,
 * spawn-frequency and money values into the EnemyHiveMind singleton, shifting four of them by a
 * player-count factor. Players must already be registered on GameBase, since the count is read at
 * call time.
 */
using System;
using System.Xml.Linq;
using DortaZa;

namespace ARPGGame
{
    public static class DifficultyTweakData
    {
        public static void Configure(XDocument loadXml, Difficulty diff)
        {
            string diffName;

            // Any value other than EASY or HARD falls back to the "medium" section.
            switch (diff)
            {
                case (Difficulty.EASY):
                    diffName = "easy";
                    break;
                case (Difficulty.HARD):
                    diffName = "hard";
                    break;
                case (Difficulty.MEDIUM):
                default:
                    diffName = "medium";
                    break;
            }
            
            SObject configVal = SValue.FromXMLDocument(loadXml.Root).GetObject().Get(diffName).GetObject();

            // Phase is 0 for one player, about 1.0 for two (1 × 0.9 × 1.111) and about 1.8 for
            // three (2 × 0.81 × 1.111).
            float phase = (float)((GameBase.Instance.Players.Count - 1) * Math.Pow(0.9, (GameBase.Instance.Players.Count - 1))) * 1.111f;

            EnemyHiveMind.Instance.EnemyHealthAll = configVal.Get("EnemyHealthAll").GetFloat();
            EnemyHiveMind.Instance.EnemyHealthMultiplier = configVal.Get("EnemyHealthBase").GetFloat()
                + phase * configVal.Get("EnemyHealthIncr").GetFloat();
            EnemyHiveMind.Instance.EnemyDamageMultiplier = configVal.Get("EnemyDamageBase").GetFloat()
                + phase * configVal.Get("EnemyDamageIncr").GetFloat();
            EnemyHiveMind.Instance.EnemySpeedMultiplier = configVal.Get("EnemySpeedMultiplier").GetFloat();
            // Spawn frequency is the only value reduced as players are added.
            EnemyHiveMind.Instance.SpawnFrequencyMultiplier = configVal.Get("SpawnFreqBase").GetFloat()
                - phase * configVal.Get("SpawnFreqDecr").GetFloat();
            EnemyHiveMind.Instance.MoneyMultiplier = configVal.Get("MoneyBase").GetFloat()
                + phase * configVal.Get("MoneyIncr").GetFloat();
        }
    }
}
