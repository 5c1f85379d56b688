/*
 * TOKEN_JWT is typed as object, so callers must convert it to a string or a JSON value before
 * using it.
 */
using System;

namespace VelnoZa.Models
{
	public class Token_Seguranca
	{
		public Object TOKEN_JWT { get; set; }
	}
}
