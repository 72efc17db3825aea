/*
 * Shared state for building an art exam: library and exam mode, the chosen course, its course list
 * from either source, the selected lores and the question-type rules.
 */
using BralaDor;
using RabbitSQLite;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ObvaZa {
    public class ArtExamInfo : SQLObject {
        public int libType;//0,本地资源，1，web资源
        public int examType;//0、预览模式 1、任务模式

        public int courseID;//云端课件ID
        public string courseName;//课件对应名称

        public LayerTree[] courseLayer;//本地课件

        public CourseMenuInfo[] courseMenu;//web课件

        public List<LoreMenuInfo> loreList;//选中的知识点

        public List<ArtTypeInfo> types;//随机组题项
    }
}
