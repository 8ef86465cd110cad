namespace Welririx.Data.Schema
{
    /// <summary>A mirror table; only named as a parameter type, no members are used.</summary>
    public class MirTable
    {
    }
}
