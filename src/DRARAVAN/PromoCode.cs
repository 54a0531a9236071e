using System;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xna.Framework.GamerServices;

namespace DRARAVAN
{
    /// <summary>
    /// A code that unlocks an offer in another game for one gamer.
    /// </summary>
    public class PromoCode
    {
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public readonly string OfferId;
        public readonly string Description;
        public readonly string UserCode;

        public PromoCode(string offerId, string description, string userCode)
        {
            OfferId = offerId;
            Description = description;
            UserCode = userCode;
        }

        /// <summary>
        /// Works out the codes of one gamer: each comes from the gamertag and the offer id.
        /// </summary>
        public class PromoCodeManager
        {
            private SignedInGamer _gamer;

            public PromoCodeManager(SignedInGamer gamer)
            {
                _gamer = gamer;
            }

            public PromoCode GetDisplayCode(string offerId, string description, object state)
            {
                byte[] hash;
                using (SHA256 sha = SHA256.Create())
                    hash = sha.ComputeHash(Encoding.UTF8.GetBytes(_gamer.Gamertag + "\n" + offerId));

                StringBuilder code = new StringBuilder();
                for (int i = 0; i < 10; i++)
                {
                    if (i == 5)
                        code.Append('-');
                    code.Append(Alphabet[hash[i] % Alphabet.Length]);
                }

                return new PromoCode(offerId, description, code.ToString());
            }
        }
    }
}
