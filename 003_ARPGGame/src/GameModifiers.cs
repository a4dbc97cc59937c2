/*
 * Holds ten run modifier flags, split into six challenges that raise the score multiplier and four
 * crutches that lower it. The class counts each group and builds a short summary from those
 * counts. RunOnAllModifiers hands every flag's string key and value to a callback. GameSaver uses
 * that callback to write the flags, and reads them back under the same keys.
 */
using System;
using System.Linq;
using System.Text;

namespace ARPGGame {
    public  class GameModifiers
    {
        public bool NoLives = false;
        public bool OneHealth = false;
        public bool SharedHpPool = false;
        public bool NoHpPickups = false;
        public bool NoManaRegen = false;
        public bool ReverseHpRegen = false;
        public bool InfiniteLives = false;
        public bool HpRegen = false;
        public bool DoubleDamage = false;
        public bool DoubleLives = false;

        /// <summary>
        /// Starts at 1; crutches subtract and challenges add. For example, InfiniteLives with
        /// OneHealth gives 1 - 0.5 + 1 = 1.5. The result ranges from -0.05 with all four crutches
        /// to 4.1 with all six challenges.
        /// </summary>
        public float GetScoreMultiplier() {
            float mod = 1;
            if (InfiniteLives) mod -= 0.5f;
            if (HpRegen) mod -= 0.15f;
            if (DoubleDamage) mod -= 0.25f;
            if (DoubleLives) mod -= 0.15f;


            if (NoLives) mod += 1f;
            if (OneHealth) mod += 1f;
            if (SharedHpPool) mod += 0.1f;
            if (NoHpPickups) mod += 0.25f;
            if (NoManaRegen) mod += 0.25f;
            if (ReverseHpRegen) mod += 0.5f;
            return mod;
        }
        public int NumChallenges() {
            int count = 0;
            count += NoLives ? 1 : 0;
            count += OneHealth ? 1 : 0;
            count += SharedHpPool ? 1 : 0;
            count += NoHpPickups ? 1 : 0;
            count += NoManaRegen ? 1 : 0;
            count += ReverseHpRegen ? 1 : 0;
            return count;
        }
        public int NumCrutches()
        {
            int count = 0;
            count += InfiniteLives ? 1 : 0;
            count += HpRegen ? 1 : 0;
            count += DoubleDamage ? 1 : 0;
            count += DoubleLives ? 1 : 0;
            return count;
        }
        
        /// <summary>
        /// For example, 2 challenges and 1 crutch give "2 challenges,\n1 crutch", and nothing set
        /// gives "No modifiers".
        /// </summary>
        public override string ToString() {
            int challenges = NumChallenges();
            int crutches = NumCrutches();
            StringBuilder builder = new StringBuilder();
            if (challenges == 0 && crutches == 0) builder.Append("No modifiers");
            else {
                if (challenges > 0)
                {
                    builder.Append(challenges);
                    builder.Append(challenges == 1 ? " challenge" : " challenges");
                    if (crutches > 0)
                        builder.Append(",\n");
                }
                if (crutches > 0)
                {
                    builder.Append(crutches);
                    builder.Append(crutches == 1 ? " crutch" : " crutches");
                }
            }
            return builder.ToString();
        }
	
        /// <summary>
        /// Reads the flags of GameBase.Instance, not of the instance it is called on. The keys must
        /// match the ones LoadGame reads back.
        /// </summary>
        public static void RunOnAllModifiers(Action<string, bool> setMod) {
            GameModifiers modifiers = GameBase.Instance.GameModifiers;
            setMod("nolives", modifiers.NoLives);
            setMod("1hp", modifiers.OneHealth);
            setMod("sharehp", modifiers.SharedHpPool);
            setMod("nohppup", modifiers.NoHpPickups);
            setMod("nomanaregen", modifiers.NoManaRegen);
            setMod("revhpregen", modifiers.ReverseHpRegen);
            setMod("inflives", modifiers.InfiniteLives);
            setMod("hpregen", modifiers.HpRegen);
            setMod("doubledmg", modifiers.DoubleDamage);
            setMod("doublelife", modifiers.DoubleLives);
        }
    }
}
