using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Contacts.OldData
{
	/// <summary>The editable fields of a local task contact as they were before an edit.</summary>
	public class OldLocalTaskData : OldTaskData<LocalTaskContact>
	{
	}
}
