/*
 * Empty subclasses that inherit all behaviour from PCars2UDPManager under two other names.
 */
namespace PCarsSharedMemory.PC2UDP
{
	public class PCars3UDPManager : PCars2UDPManager
	{
	}

	public class Automobilista2UDPPManager : PCars2UDPManager
	{
	}
}
