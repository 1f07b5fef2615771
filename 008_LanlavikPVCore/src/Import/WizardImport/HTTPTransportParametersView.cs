using System;
using Lanlavik.PV.Common.Import;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Import.WizardImport
{
	public class HTTPTransportParametersView : TransportParametersBaseView<HTTPTransportParameters>
	{
		#region Parameters

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Parameters
		{
			get
			{
				return GetValue(ParametersProperty);
			}
			set
			{
				SetValue(ParametersProperty, value);
			}
		}

		#endregion

		#region Static elements

		#region HTTPTransportParametersViewInstance

		/// <summary>
		/// Propriété statique de l'entité actuellement instanciée
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<HTTPTransportParameters, HTTPTransportParametersView> HTTPTransportParametersViewInstance
			= new EntityInstanceProperty<HTTPTransportParameters, HTTPTransportParametersView>();

		#endregion
		#region Parameters

		/// <summary>
		/// Propriété statique représentant la propriété Parameters
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<HTTPTransportParameters, HTTPTransportParametersView, string> ParametersProperty
			= new EntityValueProperty<HTTPTransportParameters, HTTPTransportParametersView, string>("Parameters");

		#endregion

		#endregion
	}
}
