// Stand-in for Unity.Mathematics: the project only names the namespace (using), so the class is empty.
namespace Unity.Mathematics
{
    public static class math
    {
    }
}
