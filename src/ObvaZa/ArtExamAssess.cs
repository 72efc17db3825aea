/*
 * Record of one assessment question: its lore, directory, type and difficulty.
 */
using RabbitSQLite;
using System;

namespace ObvaZa {
    public class ArtExamAssess : SQLObject {
        public int AssessID;
        public int LoreID;
        public string Dir;
        public int Type;
        public int Difficulty;
    }
}
