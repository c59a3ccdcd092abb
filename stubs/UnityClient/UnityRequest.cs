// Stand-in for Nethereum's Unity package (Nethereum.JsonRpc.UnityClient, not served on NuGet): the
// base of its request coroutines, written on the real Nethereum packages, and the node setting.
using System;
using System.Numerics;
using System.Threading.Tasks;
using Nethereum.Web3.Accounts;

namespace Nethereum.JsonRpc.UnityClient
{
    public class UnityRequest<TResult>
    {
        public TResult Result { get; set; }
        public Exception Exception { get; set; }

        protected readonly string Url;

        // The code names a public node; when ETH_NODE_URL is set, every request goes there instead.
        protected UnityRequest(string url)
        {
            var setting = Environment.GetEnvironmentVariable("ETH_NODE_URL");
            Url = string.IsNullOrEmpty(setting) ? url : setting;
        }

        // Runs the request to its end at once, so it completes within the frame it is stepped in.
        // Errors land in Exception, never out of the coroutine.
        protected void Complete(Func<Task<TResult>> request)
        {
            try
            {
                Result = Task.Run(request).GetAwaiter().GetResult();
                Exception = null;
            }
            catch (Exception e)
            {
                Result = default(TResult);
                Exception = e;
            }
        }

        // A web3 that signs with the key (legacy transactions, EIP-155 for the node's chain id) and
        // fills in the nonce.
        protected async Task<Web3.Web3> SignerAsync(string privateKey)
        {
            BigInteger chainId = (await new Web3.Web3(Url).Eth.ChainId.SendRequestAsync()).Value;
            var web3 = new Web3.Web3(new Account(privateKey, chainId), Url);
            web3.TransactionManager.UseLegacyAsDefault = true;
            return web3;
        }
    }
}
