using mset.NSEventAggregator;
using mset.NSProject;
using Xunit;

namespace mset.Tests
{
    public class ProjectTests
    {
        [Fact]
        public void FileNameDropsForbiddenCharacters()
        {
            var project = new Project(MyEa.Instance) { Name = "NC:10/12*01|02?" };

            Assert.Equal("NC10120102", project.PrepareFileName());
        }
    }
}
