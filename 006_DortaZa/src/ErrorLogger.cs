/*
 * Collects resource errors as "context: message" strings and forwards each one to
 * ResourceContext.Log. SetContext sets the prefix for later Add calls, and Clear empties both the
 * list and the context.
 */
using System.Collections.Generic;
using System.Linq;
using DortaZa.Drawing;
using DortaZa.WorldObjects;

namespace DortaZa
{
	public class ErrorLogger
	{
		private List<string> errors;
		private string context;

		public ErrorLogger()
		{
			this.errors = new List<string>();
			this.context = "";
		}

		public void Clear()
		{
			this.errors.Clear();
			this.context = "";
		}

		public void SetContext(string context)
		{
			this.context = context;
		}

		public void Add(string message)
		{
			errors.Add(context + ": " + message);
			ResourceContext.Log("Resource error: " + context + ": " + message);
		}

		public string[] GetAllErrors()
		{
			return errors.ToArray();
		}
	}
}
