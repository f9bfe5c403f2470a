namespace SolleTix.Engine.Exceptions
{
	// Summary:
	//     This is base class for all the Exceptions in the PulseBuilding.Engine.
	public class PulseBuildingException : System.Exception
	{
		/// <summary>
		/// Starts as "" so the single-argument constructor leaves ExceptionType non-null.
		/// </summary>
		private string _exceptionType = "";

		// Summary:
		//     Constructor of the exception
		//
		// Parameters:
		//   message:
		//     detal error message
		public PulseBuildingException(string message)
			:
			base(message)
		{
		}

		// Summary:
		//     Constructor of the exception
		//
		// Parameters:
		//   exceptionType:
		//     type of exception
		//
		//   message:
		//     detail error message embadding in message body
		public PulseBuildingException(string exceptionType, string message)
			: base(message)
		{
			// Stored as given; only the setter below maps null to "".
			_exceptionType = exceptionType;
		}

		// Summary:
		//     Exception type
		public string ExceptionType
		{
			get { return _exceptionType; }
			// Null is stored as "" so readers can use ExceptionType without a null check.
			set {  if (value == null) {
				_exceptionType = ""; }
				else {
				_exceptionType = value; } }
		}

	}


	// Summary:
	//     Exception class
	public class ArrayIndexOutOfRangeException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public ArrayIndexOutOfRangeException(string message)
			: base(StringResource.ArrayIndexOutofRange, message)
		{
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public ArrayIndexOutOfRangeException()
			: base(StringResource.ArrayIndexOutofRange, StringResource.ArrayIndexOutofRange)
		{
		}
	}


	// Summary:
	//     Exception class
	public class IndexOutOfRangeException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public IndexOutOfRangeException(string message)
			: base(StringResource.IndexOutofRange, message)
		{
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public IndexOutOfRangeException()
			: base(StringResource.IndexOutofRange, StringResource.IndexOutofRange)
		{
		}

	}


	// Summary:
	//     Exception class
	public class InvalidParameterException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidParameterException(string message)
			:
			base(StringResource.InvalidParameter, message)
		{
		}
	}

	// Summary:
	//     Exception class
	public class UnexpectedException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public UnexpectedException(string message)
			: base(StringResource.UnexpectedError, message)
		{
		}



		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public UnexpectedException(System.Exception err)
			: base(StringResource.UnexpectedError, err.Message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidEnumerationValueException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidEnumerationValueException(string message)
			:
			base(StringResource.InvalidEnumerationValue, message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class FunctionNotImplementedException : PulseBuildingException
	{

		private static string MakeMessage(string functionName)
		{
			// The text is literal English; only ExceptionType comes from StringResource. A null
			// name concatenates as empty.
			return functionName + " is not Implemented";
		}



		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public FunctionNotImplementedException(string functionName)
			: base(StringResource.FunctionNotImpl, FunctionNotImplementedException.MakeMessage(functionName))
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidTypeException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidTypeException(string message)
			:
			base(StringResource.InvalidType, message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InstrumentErrorException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InstrumentErrorException(string message)
			:
			base(StringResource.InstrumentError, message)
		{
		}
	}


	// Summary:
	//     Exception class
	public class InvalidSGException : InstrumentErrorException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidSGException()
			:
			base(StringResource.InvalidSG)
		{
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidSGException(string message)
			:
			base(StringResource.InvalidSG + ": " + message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidSAException : InstrumentErrorException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidSAException()
			:
			base(StringResource.InvalidSA)
		{
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidSAException(string message)
			:
			base(StringResource.InvalidSA + ": " + message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidOperationException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public InvalidOperationException(string message)
			:
			base("Invalid operation", message)
		{
		}
	}



	// Summary:
	//     Exception class
	public class CannotFindElementException : PulseBuildingException
	{

		private static string MakeMessage(string name)
		{
			// The name is shown in quotes. A null name concatenates as empty, giving a pair of
			// quotes with nothing between.
			return "Cannot find \"" + name + "\" in the library";
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public CannotFindElementException(string name)
			: base(StringResource.CannotFindElement, CannotFindElementException.MakeMessage(name))
		{
		}
	}



	// Summary:
	//     Exception class
	public class NameNotEmptyException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public NameNotEmptyException()
			: base(StringResource.NameNotEmpty, StringResource.NameNotEmpty)
		{
		}
	}



	// Summary:
	//     Exception class
	public class NameAlreadyExistException : PulseBuildingException
	{

		private static string MakeMessage(string name)
		{
			// The name is shown in quotes. A null name concatenates as empty.
			return "The name \"" + name + "\" is already in the library";
		}

		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException(System.String message).
		public NameAlreadyExistException(string name)
			: base(StringResource.NameAlreadyExist, NameAlreadyExistException.MakeMessage(name))
		{
		}
	}



	// Summary:
	//     Exception class
	public class ObjectAlreadyExistException : PulseBuildingException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public ObjectAlreadyExistException()
			: base(StringResource.ObjectAlreadyExist, StringResource.ObjectAlreadyExist)
		{
		}
	}



	// Summary:
	//     Exception class
	public class ArraySizeMismatchException : InvalidParameterException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public ArraySizeMismatchException()
			:
			base(StringResource.ArraySizeMismatch)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidConnectionEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidConnectionEnumValueException()
			:
			base(StringResource.InvalidEnum_Connect)
		{
		}
	}


	// Summary:
	//     Exception class
	public class InvalidPulseEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidPulseEnumValueException()
			:
			base(StringResource.InvalidEnum_Pulse)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidModulationEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidModulationEnumValueException()
			:
			base(StringResource.InvalidEnum_Mod)
		{
		}
	}


	// Summary:
	//     Exception class
	public class InvalidEventEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidEventEnumValueException()
			:
			base(StringResource.InvalidEnum_Event)
		{
		}
	}



	// Summary:
	//     Exception class
	public class InvalidObjectEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidObjectEnumValueException()
			:
			base(StringResource.InvalidEnum_Ref)
		{
		}
	}


	// Summary:
	//     Exception class
	public class InvalidJitterEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidJitterEnumValueException()
			:
			base(StringResource.InvalidEnum_Jitter)
		{
		}
	}


	// Summary:
	//     Exception class
	public class InvalidChirpDirectionEnumValueException : InvalidEnumerationValueException
	{
		// Summary:
		// Inherited constructor Engine.Exceptions.PulseBuildingException
		public InvalidChirpDirectionEnumValueException()
			:
			base(StringResource.InvalidEnum_ChirpDir)
		{
		}
	}
}
