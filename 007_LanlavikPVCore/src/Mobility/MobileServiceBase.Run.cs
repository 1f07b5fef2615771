using Lanlavik.Data;

namespace Lanlavik.PV.Core.Mobility
{
	/// <summary>
	/// Part of the smartphone service base that every service overrides and calls: the service entry point and the
	/// business-result checks (an unsuccessful result ends the request with an exception).
	/// </summary>
	public abstract partial class MobileServiceBase<TParams, TResult>
	{
		/// <summary>
		/// Exécution du service.
		/// </summary>
		/// <param name="param">Paramètres du service.</param>
		/// <returns>Résultat du service.</returns>
		/// <remarks>A service that runs asynchronously overrides <see cref="RunAsync"/> instead; this waits for it.</remarks>
		public virtual TResult Run(TParams param)
		{
			return RunAsync(param).GetAwaiter().GetResult();
		}

		/// <summary>
		/// Exécution asynchrone du service (par défaut, <see cref="Run"/>) : un service en surcharge l'une ou l'autre.
		/// </summary>
		/// <param name="param">Paramètres du service.</param>
		/// <returns>Résultat du service.</returns>
		public virtual System.Threading.Tasks.Task<TResult> RunAsync(TParams param)
		{
			return System.Threading.Tasks.Task.FromResult(Run(param));
		}

		/// <summary>
		/// Throws when the business result is not a success.
		/// </summary>
		protected void CheckBr(BusinessResult br, string errorMessage = "")
		{
			br.CheckBr(errorMessage);
		}

		/// <summary>
		/// Throws when the business result is not a success, else returns its value.
		/// </summary>
		protected T CheckBr<T>(BusinessResult<T> br, string errorMessage = "")
		{
			return br.CheckBr(errorMessage);
		}
	}
}
