/*
 * Lists the members a switch must expose to be held in CommandSwitchArrayList.
 */
namespace GalveTix.DrabeTo
{
	public interface ICommandSwitch
	{
		object Value {get; set;}
		bool Explicit {get;}
		string Name {get;}
		string Description {get;}
		string[] Aliases {get;}
		string TypeName {get;}
	}
}
