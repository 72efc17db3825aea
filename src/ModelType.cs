/// <summary>
/// What a dragged model is.
/// </summary>
public enum ModelType
{
    NormalModel,
}
