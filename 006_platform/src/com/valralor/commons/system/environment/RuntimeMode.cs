/*
 * Reports the runtime mode as one of four constants, taken from an explicitly set value or from
 * boolean system properties named after the constants. Checks run in the order development, test,
 * staging, with production returned when none matches. The first property found true is stored in
 * currentMode, so later property changes are ignored until SetRuntimeMode(null) clears it.
 */
using System;
using java.lang;

namespace com.valralor.commons.system.environment {
	/// <summary>
	/// Determines in which mode the runtime is run. You can use the system property 'developmentMode', 'stagingMode' 'testMode' or 'productionMode'
	/// for specifying the runtime. 'productionMode' is the default mode.
	/// </summary>
	public class RuntimeMode {
		public const string DEVELOPMENT = "developmentMode";
		public const string STAGING = "stagingMode";
		public const string TEST = "testMode";
		public const string PRODUCTION = "productionMode";
		
		private static readonly RuntimeMode INSTANCE = new RuntimeMode();
		
		private string currentMode = null;
		
		public bool IsProduction() {
			return IsProductionButNotStaging() || IsStaging();
		}

		public bool IsProductionButNotStaging() {
			return GetCurrentRuntimeMode().Equals(PRODUCTION);
		}

		public bool IsTest() {
			return GetCurrentRuntimeMode().Equals(TEST);
		}
		
		public bool IsDevelopment() {
			return GetCurrentRuntimeMode().Equals(DEVELOPMENT);
		}

		public bool IsStaging() {
			return GetCurrentRuntimeMode().Equals(STAGING);
		}
		
		public string GetCurrentRuntimeMode() {
			if(IsRuntimeModeSet(DEVELOPMENT)) {
				return DEVELOPMENT;
			}
			if(IsRuntimeModeSet(TEST)) {
				return TEST;
			}
			if(IsRuntimeModeSet(STAGING)) {
				return STAGING;
			}
			return PRODUCTION;
		}
		
		private bool IsRuntimeModeSet(string propertyName)
		{
			// Example: with only stagingMode=true, the development and test checks leave
			// currentMode null, and the staging check stores it. Later calls then compare against
			// it without reading properties, case-insensitively.
			if (currentMode == null && JavaNumbers.ParseBoolean(GetSystemProperty(propertyName)))
			{
				currentMode = propertyName;
			}

			return JString.EqualsIgnoreCase(propertyName, currentMode);
		}
		
		public void SetRuntimeMode(string currentMode) {
			this.currentMode = currentMode;
		}
		
		protected virtual string GetSystemProperty(string propertyName) {
			return JavaSystem.GetProperty(propertyName);
		}
		
		public static RuntimeMode GetInstance() {
			return INSTANCE;
		}
		
	}
}
