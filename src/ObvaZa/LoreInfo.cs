/*
 * Serializable lore record that groups a layer with its label, assessment, movie and source data.
 */
using RabbitSQLite;
using System;

namespace ObvaZa
{
    [Serializable]
    public class LoreInfo : SQLObject
    {
        public Layer layer;
        public LabelInfo[] label;
        public AssessInfo[] assess;
        public MovieInfo movie;
        public SourcesInfo[] sources;
    }
}
