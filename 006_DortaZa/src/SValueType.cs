namespace DortaZa
{
    /// <summary> The kinds of value an SValue can hold. The numbers are the type tags of the
    /// binary form. </summary>
    public enum SValueType
    {
        Null = 0,
        Boolean = 1,
        Integer = 2,
        Float = 3,
        String = 4,
        Array = 5,
        Object = 6,
        IntegerArray = 7,
        Vector2 = 8
    }
}
