using Runner.Core.Contacts.Tasks;

namespace Runner.Core.Contacts.OldData
{
	/// <summary>The editable fields of a master task contact as they were before an edit.</summary>
	public class OldMasterTaskData : OldTaskData<MasterTaskContact>
	{
	}
}
