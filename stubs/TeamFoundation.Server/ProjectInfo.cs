// Stand-in for the Team Foundation server library, which cannot be had here: a team project as
// the project picker hands it on.
namespace Microsoft.TeamFoundation.Server
{
    public class ProjectInfo
    {
        public ProjectInfo(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
