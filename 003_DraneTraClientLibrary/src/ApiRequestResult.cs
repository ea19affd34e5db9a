/*
 * Carries the outcome of an API call: a success flag, an error category, and optionally the caught
 * exception or the server's validation details. A generic subclass adds the parsed payload.
 * Results are created through the static Ok and Error factories rather than the constructors.
 */
using DraneTra.ClientLibrary.Resources;
using System;

namespace DraneTra.ClientLibrary
{
	public class ApiRequestResult
	{
		public ApiRequestResult(bool succeeded, RequestError requestError, Exception exception, ValidationProblemDetails validationProblemDetails)
		{
			Succeeded = succeeded;
			RequestError = requestError;
			Exception = exception;
			ValidationResults = validationProblemDetails;
		}

		public static ApiRequestResult Ok()
		{
			return new ApiRequestResult(true, RequestError.None, null, null);
		}

		public static ApiRequestResult Error(RequestError requestError, ValidationProblemDetails validationResults = null)
		{
			return new ApiRequestResult(false, requestError, null, validationResults);
		}

		/// <summary>
		/// An exception result is always tagged RequestError.Exception and carries no validation
		/// details.
		/// </summary>
		public static ApiRequestResult Error(Exception exception)
		{
			return new ApiRequestResult(false, RequestError.Exception, exception, null);
		}

		//
		// Properties
		//

		public bool Succeeded { get; }
		public RequestError RequestError { get; }
		public Exception Exception { get; }
		public ValidationProblemDetails ValidationResults { get; }
	}

	public class ApiRequestResult<T> : ApiRequestResult
	{
		public ApiRequestResult(bool succeeded, T data, RequestError requestError, Exception exception, ValidationProblemDetails validationProblemDetails) : base(succeeded, requestError, exception, validationProblemDetails)
		{
			Data = data;
		}

		/// <summary>
		/// These factories hide the base ones with new, so calling them on
		/// ApiRequestResult&lt;T&gt; returns the typed result; on any failure Data is default(T).
		/// </summary>
		public static new ApiRequestResult<T> Ok(T data)
		{
			return new ApiRequestResult<T>(true, data, RequestError.None, null, null);
		}

		public static new ApiRequestResult<T> Error(RequestError requestError, ValidationProblemDetails validationProblemDetails = null)
		{
			return new ApiRequestResult<T>(false, default(T), requestError, null, validationProblemDetails);
		}

		public static new ApiRequestResult<T> Error(Exception exception)
		{
			return new ApiRequestResult<T>(false, default(T), RequestError.Exception, exception, null);
		}

		//
		// Properties
		//

		public T Data { get; }
	}
}
