using System;
using System.Collections.Generic;
using RabbitSQLite;

namespace ObvaZa
{
    /// <summary>
    /// One group of a random art examination: num questions drawn from assessArray, each worth
    /// assessScore points.
    /// </summary>
    [Serializable]
    public class ArtTypeInfo : SQLObject
    {
        /// <summary>
        /// The question type (ArtExamAssess.Type) of the group.
        /// </summary>
        public int type;
        public int assessScore;
        public int num;
        /// <summary>
        /// The questions the group may draw from.
        /// </summary>
        public ArtExamAssess[] assessArray = new ArtExamAssess[0];
        /// <summary>
        /// The questions GetRandom drew.
        /// </summary>
        public ArtExamAssess[] randomArray = new ArtExamAssess[0];

        /// <summary>
        /// Draws num different questions (all when there are fewer) into randomArray.
        /// </summary>
        public void GetRandom()
        {
            List<ArtExamAssess> pool = new List<ArtExamAssess>(assessArray);
            List<ArtExamAssess> drawn = new List<ArtExamAssess>();
            Random random = new Random();
            while (drawn.Count < num && pool.Count > 0)
            {
                int index = random.Next(pool.Count);
                drawn.Add(pool[index]);
                pool.RemoveAt(index);
            }
            randomArray = drawn.ToArray();
        }
    }
}
