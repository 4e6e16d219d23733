/*
 * GenerateCode and ValidateCode share ComputeTotp and the same UTC time step. A code made now
 * therefore matches on validation within the window, as long as the token and modifier are the
 * same. A different modifier changes the hashed message.
 */
using System;
using System.Buffers.Binary;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Identity.Security;

/// <summary>
/// RFC 6238 验证码：以安全令牌为密钥，对三分钟的时间步与用途做 HMAC-SHA1，取六位数字
/// </summary>
public class TotpService : ITotpService, ITransientDependency
{
    private static readonly TimeSpan Timestep = TimeSpan.FromMinutes(3);

    /// <summary>
    /// 生成当前时间步的验证码
    /// </summary>
    public string GenerateCode(byte[] securityToken, string modifier)
    {
        return ComputeTotp(securityToken, GetCurrentTimeStep(), modifier).ToString("D6", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// 校验验证码：当前时间步及前后各两步内有效
    /// </summary>
    public bool ValidateCode(byte[] securityToken, int code, string modifier)
    {
        var currentTimeStep = GetCurrentTimeStep();
        // The window is five three-minute steps. A code stays valid until its own step plus two
        // ends, which is 6 to 9 minutes after it was made.
        for (var i = -2; i <= 2; i++)
        {
            if (ComputeTotp(securityToken, currentTimeStep + i, modifier) == code)
            {
                return true;
            }
        }
        return false;
    }

    private static long GetCurrentTimeStep()
    {
        // This is integer division by 180. For example, Unix time 1,000,000 gives step 5555.
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds() / (long)Timestep.TotalSeconds;
    }

    private static int ComputeTotp(byte[] securityToken, long timeStep, string modifier)
    {
        var modifierBytes = Encoding.UTF8.GetBytes(modifier ?? string.Empty);
        var message = new byte[sizeof(long) + modifierBytes.Length];
        BinaryPrimitives.WriteInt64BigEndian(message, timeStep);
        modifierBytes.CopyTo(message, sizeof(long));
        var hash = HMACSHA1.HashData(securityToken, message);
        // The low four bits of the last byte give an offset from 0 to 15. With SHA-1's 20 bytes,
        // offset plus 3 stays inside the hash.
        var offset = hash[^1] & 0xf;
        var binaryCode = (hash[offset] & 0x7f) << 24
                         | hash[offset + 1] << 16
                         | hash[offset + 2] << 8
                         | hash[offset + 3];
        // The masked 31-bit value mod 1,000,000 leaves six digits. GenerateCode zero-pads the
        // result, so 4321 is sent as 004321.
        return binaryCode % 1000000;
    }
}
