/// <summary>
/// Where GetLevel looks: editing copy, stored data, or a blank level.
/// </summary>
public enum LOAD_TYPE
{
    EDITING_FIRST,
    EDITING_ONLY,
    ROOT_FIRST,
    ROOT_ONLY,
    NEW
}
