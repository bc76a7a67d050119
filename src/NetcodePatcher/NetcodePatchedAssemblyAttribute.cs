/*
 * Marker attribute that can only be applied to a module.
 */
using System;

namespace CyvaTix.NetcodePatcher
{
	[AttributeUsage(AttributeTargets.Module)]
	class NetcodePatchedAssemblyAttribute : Attribute
	{
	}
}
