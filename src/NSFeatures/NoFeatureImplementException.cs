/*
 * Declares an exception type whose three constructors pass an optional message and inner exception
 * to Exception.
 */
using System;

namespace mset.NSFeatures {
	/// <summary>
	/// Without an access modifier, this class is internal to its assembly.
	/// </summary>
	class NoFeatureImplementException : Exception {
		public NoFeatureImplementException() { }
		public NoFeatureImplementException(string message) : base(message) { }
		public NoFeatureImplementException(string message, Exception inner) : base(message, inner) { }
	}
}
