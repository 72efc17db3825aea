/*
 * Image target whose Awake and Update only call the base; TargetBuilder attaches it.
 */
using EasyAR;
using UnityEngine;
using UnityEngine.UI;

public class SuperImagetTargetBehaviour : ImageTargetBehaviour
{
    protected override void Awake()
    {
        base.Awake();
    }
    protected override void Update()
    {
        base.Update();
    }
}
