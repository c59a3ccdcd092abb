using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Nethereum.KeyStore;
using Nethereum.KeyStore.Model;
using Nethereum.Signer;
using UnityEngine;

/// <summary>A scene started by the host, as the start runs it, with its own data folder and the
/// output it printed.</summary>
public sealed class SceneTest : IDisposable
{
    public readonly List<string> Output = new List<string>();
    public readonly Host Host = new Host();
    public readonly string Data = Directory.CreateTempSubdirectory("scene").FullName;

    public SceneTest(string scene = null)
    {
        Application.persistentDataPath = Data;
        Engine.output = Output.Add;
        if (scene != null) Host.Start(scene);
    }

    public void Run(params string[] commands) => Host.Run(commands);
    public GameObject Find(string name) => Host.Find(name);
    public bool Said(string text) => Output.Any(l => l.Contains(text));

    /// <summary>A keystore with light key derivation, so tests decrypt it quickly.</summary>
    public static (string address, string json) Keystore(string password)
    {
        var key = EthECKey.GenerateKey();
        var json = new KeyStoreScryptService().EncryptAndGenerateKeyStoreAsJson(password, key.GetPrivateKeyAsBytes(), key.GetPublicAddress(),
            new ScryptParams { Dklen = 32, N = 1024, R = 8, P = 1 });
        return (key.GetPublicAddress(), json);
    }

    public void Dispose()
    {
        Engine.Reset();
        Engine.output = Console.WriteLine;
        Directory.Delete(Data, true);
    }
}
