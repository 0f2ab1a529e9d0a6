/*
 * An ArrayList that accepts only ICommandSwitch items and adds lookup by switch name.
 */
using System.Collections;

namespace GalveTix.DrabeTo
{
	public class CommandSwitchArrayList : ArrayList
	{
		public CommandSwitchArrayList()
		{
		}
		
 		public override int Add(object commandSwitch)
		{
			// Any other object, including null, is rejected with ArrayTypeMismatchException.
			if (!(commandSwitch is ICommandSwitch))
			{
				throw new System.ArrayTypeMismatchException("Only objects with ICommandSwitch interface may be added to this collection");
			}
			
			return base.Add(commandSwitch);
		}
		
		/// <summary>
		/// Returns the first switch whose Name matches exactly, case-sensitively, or null if none
		/// does.
		/// </summary>
		public ICommandSwitch this [string switchName]
		{
			get
			{
				ICommandSwitch foundCommandSwitch = null;
				foreach (ICommandSwitch commandSwitch in this)
				{
					if (commandSwitch.Name == switchName)
					{
                        foundCommandSwitch = commandSwitch;
						break;
					}
				}
				return foundCommandSwitch;
			}
		}
	}
}
