using UnityEngine;

namespace ObvaZa
{
    // 项目管理
    public class ProjectStateMger : MonoBehaviour
    {
    }
}
