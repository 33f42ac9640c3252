// Stand-in for the CAD program's jig prompt options: the message-and-keywords constructors part 004 uses.
namespace Autodesk.AutoCAD.EditorInput
{
	public partial class JigPromptPointOptions
	{
		public JigPromptPointOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
	}
	public partial class JigPromptDistanceOptions
	{
		public JigPromptDistanceOptions(string messageAndKeywords, string globalKeywords) { SetMessageAndKeywords(messageAndKeywords, globalKeywords); }
	}
}
