/// <summary>
/// What a gesture acts on: a 3D model rotates and scales, a UI image (_2D) only scales.
/// </summary>
public enum GestureType
{
    _2D,
    _3D,
}
