// Stand-in for Nethereum's Unity package (Nethereum.JsonRpc.UnityClient, not served on NuGet): the
// request coroutines the scripts use, each doing its work through the real Nethereum packages.
using System.Collections;
using Nethereum.Hex.HexTypes;
using Nethereum.RPC.Eth.DTOs;

namespace Nethereum.JsonRpc.UnityClient
{
    public class EthCallUnityRequest : UnityRequest<string>
    {
        public EthCallUnityRequest(string url) : base(url) { }

        public IEnumerator SendRequest(CallInput callInput, BlockParameter block)
        {
            Complete(() => new Web3.Web3(Url).Eth.Transactions.Call.SendRequestAsync(callInput, block));
            yield break;
        }
    }

    public class EthGetBalanceUnityRequest : UnityRequest<HexBigInteger>
    {
        public EthGetBalanceUnityRequest(string url) : base(url) { }

        public IEnumerator SendRequest(string address, BlockParameter block)
        {
            Complete(() => new Web3.Web3(Url).Eth.GetBalance.SendRequestAsync(address, block));
            yield break;
        }
    }

    public class EthBlockNumberUnityRequest : UnityRequest<HexBigInteger>
    {
        public EthBlockNumberUnityRequest(string url) : base(url) { }

        public IEnumerator SendRequest()
        {
            Complete(() => new Web3.Web3(Url).Eth.Blocks.GetBlockNumber.SendRequestAsync());
            yield break;
        }
    }

    public class EthGetLogsUnityRequest : UnityRequest<FilterLog[]>
    {
        public EthGetLogsUnityRequest(string url) : base(url) { }

        public IEnumerator SendRequest(NewFilterInput filter)
        {
            Complete(() => new Web3.Web3(Url).Eth.Filters.GetLogs.SendRequestAsync(filter));
            yield break;
        }
    }

    public class TransactionSignedUnityRequest : UnityRequest<string>
    {
        private readonly string privateKey;

        public TransactionSignedUnityRequest(string url, string privateKey, string account) : base(url)
        {
            this.privateKey = privateKey;
        }

        // Fills in the gas (estimated) and the gas price (the node's) when the input leaves them out.
        public IEnumerator SignAndSendTransaction(TransactionInput transactionInput)
        {
            Complete(async () =>
            {
                var web3 = await SignerAsync(privateKey);
                if (transactionInput.Gas == null)
                    transactionInput.Gas = await web3.Eth.Transactions.EstimateGas.SendRequestAsync(transactionInput);
                if (transactionInput.GasPrice == null)
                    transactionInput.GasPrice = await web3.Eth.GasPrice.SendRequestAsync();
                return await web3.TransactionManager.SendTransactionAsync(transactionInput);
            });
            yield break;
        }
    }

    public class EthTransferUnityRequest : UnityRequest<string>
    {
        private readonly string privateKey;

        public EthTransferUnityRequest(string url, string privateKey, string account) : base(url)
        {
            this.privateKey = privateKey;
        }

        public IEnumerator TransferEther(string toAddress, decimal etherAmount, decimal gasPriceGwei)
        {
            Complete(async () => await (await SignerAsync(privateKey)).Eth.GetEtherTransferService().TransferEtherAsync(toAddress, etherAmount, gasPriceGwei));
            yield break;
        }
    }

    public class TransactionReceiptPollingRequest : UnityRequest<TransactionReceipt>
    {
        public TransactionReceiptPollingRequest(string url) : base(url) { }

        // Asks for the receipt until the node has one, waiting the given seconds between asks.
        public IEnumerator PollForReceipt(string transactionHash, float secondsBetweenPolls)
        {
            while (true)
            {
                Complete(() => new Web3.Web3(Url).Eth.Transactions.GetTransactionReceipt.SendRequestAsync(transactionHash));
                if (Exception != null || Result != null)
                    yield break;
                yield return new UnityEngine.WaitForSeconds(secondsBetweenPolls);
            }
        }
    }
}
