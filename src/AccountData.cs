/*
 * Serializable record pairing an account's name and public address with its encrypted keystore
 * JSON.
 */
using System;

[Serializable]
	public class AccountData
	{
		public string name;
		public string publicAddress;
		public string eJson;
		public AccountData(string _name, string _pAddress, string _eJson)
		{
			this.name = _name;
			this.publicAddress = _pAddress;
			this.eJson = _eJson;
		}
	}
