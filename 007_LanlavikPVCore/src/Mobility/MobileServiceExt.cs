using Lanlavik.Data;
using Lanlavik.Data.Task;
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Upgrade;
using Lanlavik.Progiciel.Task;
using Newtonsoft.Json;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Méthodes d'extensions communes à tous les services smartphones.
	/// </summary>
	public static class MobileServiceExt
	{
		/// <summary>
		/// Throw an exception if the business result is not success
		/// </summary>
		/// <param name="br">Business result instance</param>
		public static void CheckBr(this BusinessResult br)
		{
			CheckBr(br, string.Empty);
		}

		/// <summary>
		/// Throw an exception if the business result is not success
		/// </summary>
		/// <param name="br">Business result instance</param>
		/// <param name="errorMessage">Message d'erreur.</param>
		public static void CheckBr(this BusinessResult br, string errorMessage)
		{
			if (!br.IsSuccess)
			{
				// Any errors collected in br are not passed on. Only errorMessage, empty by
				// default, goes into the exception.
				throw new BusinessResultException(errorMessage);
			}
		}

		/// <summary>
		/// Throw an exception or return the value if the business result type is strongly typed
		/// </summary>
		/// <typeparam name="T">Business result type</typeparam>
		/// <param name="br">Business result instance</param>
		/// <returns>Business result value if success</returns>
		public static T CheckBr<T>(this BusinessResult<T> br)
		{
			return CheckBr(br, string.Empty);
		}

		/// <summary>
		/// Throw an exception or return the value if the business result type is strongly typed
		/// </summary>
		/// <typeparam name="T">Business result type</typeparam>
		/// <param name="br">Business result instance</param>
		/// <param name="errorMessage">Message d'erreur.</param>
		/// <returns>Business result value if success</returns>
		public static T CheckBr<T>(this BusinessResult<T> br, string errorMessage)
		{
			// The value is read only after success is checked, so a failed result never hands back
			// a partial value.
			CheckBr((BusinessResult)br, errorMessage);
			return br.Value;
		}
	}
}
