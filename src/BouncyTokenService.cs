using System.Numerics;
using Nethereum.Contracts;
using Nethereum.RPC.Eth.DTOs;
using Nethereum.Util;

/// <summary>
/// Encodes the calls and transactions of the token (18 decimals) and decodes its answers. The game
/// contract is the spender of every allowance.
/// </summary>
public class BouncyTokenService
{
    public const string ADDRESS = "0x5d3f1e7c2a9b4e8f6c0d1a2b3c4d5e6f7a8b9c0d";

    private const string ABI = @"[
        {'type':'function','name':'balanceOf','inputs':[{'type':'address'}],'outputs':[{'type':'uint256'}]},
        {'type':'function','name':'allowance','inputs':[{'type':'address'},{'type':'address'}],'outputs':[{'type':'uint256'}]},
        {'type':'function','name':'approve','inputs':[{'type':'address'},{'type':'uint256'}],'outputs':[{'type':'bool'}]},
        {'type':'function','name':'increaseApproval','inputs':[{'type':'address'},{'type':'uint256'}],'outputs':[{'type':'bool'}]},
        {'type':'function','name':'decreaseApproval','inputs':[{'type':'address'},{'type':'uint256'}],'outputs':[{'type':'bool'}]}
    ]";

    private Contract contract = new Contract(null, ABI, ADDRESS);

    public CallInput CreateBalanceOfInput(string address)
    {
        return contract.GetFunction("balanceOf").CreateCallInput(address);
    }

    /// <summary>
    /// Whole tokens: 1500000000000000000 units read as 1.5.
    /// </summary>
    public decimal DecodeBalance(string result)
    {
        return UnitConversion.Convert.FromWei(contract.GetFunction("balanceOf").DecodeTypeOutput<BigInteger>(result), 18);
    }

    public CallInput CreateAllowanceInput(string owner)
    {
        return contract.GetFunction("allowance").CreateCallInput(owner, BouncyRoulletteGameService.ADDRESS);
    }

    public decimal DecodeAllowance(string result)
    {
        return UnitConversion.Convert.FromWei(contract.GetFunction("allowance").DecodeTypeOutput<BigInteger>(result), 18);
    }

    /// <summary>
    /// The amount is in the token's smallest unit, as the caller converted it.
    /// </summary>
    public TransactionInput CreateApproveInput(BigInteger amount, string from)
    {
        return contract.GetFunction("approve").CreateTransactionInput(from, BouncyRoulletteGameService.ADDRESS, amount);
    }

    /// <summary>
    /// The amount is in whole tokens, as typed: 5 raises the allowance by 5 tokens.
    /// </summary>
    public TransactionInput CreateIncreaseApprovalInput(BigInteger amount, string from)
    {
        return contract.GetFunction("increaseApproval").CreateTransactionInput(from, BouncyRoulletteGameService.ADDRESS, UnitConversion.Convert.ToWei(amount));
    }

    public TransactionInput CreateDecreaseApprovalInput(BigInteger amount, string from)
    {
        return contract.GetFunction("decreaseApproval").CreateTransactionInput(from, BouncyRoulletteGameService.ADDRESS, UnitConversion.Convert.ToWei(amount));
    }
}
