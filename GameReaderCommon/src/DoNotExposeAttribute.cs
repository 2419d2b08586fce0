using System;

namespace GameReaderCommon
{
	/// <summary>
	/// Hides property or method from simhub exposed list
	/// </summary>
	public class DoNotExposeAttribute : Attribute
	{
	}
}
