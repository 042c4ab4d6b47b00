/*
 * Forwards data-collection calls to a retained helper held in static fields. InitializeWithHelper
 * stores a non-null helper and marks the class ready. Before that, or after Unitialize, each
 * forwarding method does nothing.
 */
using DORLAVIO;
using ZALRELIN;
using DORLAVIO.Configuration;
using ZALRELIN.Configuration.MT;
using ZALRELIN.Configuration;

namespace Syromex.CBS
{
    public class ProductClient
    {
        /// <summary>
        /// Retained on initialization and released by Unitialize; hasInitialized gates every use.
        /// </summary>
        private static Product.Helper.WSHPHelper cbsHelper;
        private static bool hasInitialized = false;

        private ProductClient()
        {

        }

        public static void InitializeWithHelper(Product.Helper.WSHPHelper helper)
        {
            if (helper != null)
            {
                cbsHelper = (Product.Helper.WSHPHelper)helper.Retain();
                hasInitialized = true;
            }
        }

        /// <summary>
        /// The flag is cleared even when nothing was initialized, so a repeated call does not
        /// release again.
        /// </summary>
        public static void Unitialize()
        {            
            if (hasInitialized)
            {
                cbsHelper.Release();
                cbsHelper = null;
            }
            hasInitialized = false;            
        }

        static bool IsHelpValid()
        {
            return hasInitialized && (cbsHelper != null);
        }

        /// <summary>
        /// The three forwarders share this guard: while no helper is held, a call is dropped
        /// without error.
        /// </summary>
        public static void AutoCreatedIncreaseDataCollect(string target, string key)
        {
            if (IsHelpValid())
            {
                cbsHelper.AutoCreatedIncreaseDataCollect(target, key);
            }            
        }

        public static void CustomStringDataCollect(string target, string key)
        {
            if (IsHelpValid())
            {
                cbsHelper.CustomStringDataCollect(target, key);
            }            
        }

        public static void CommIncreaseDataCollect(string target, string key)
        {
            if (IsHelpValid())
            {
                
                cbsHelper.CommIncreaseDataCollect(target, key);
            }            
        }
    }
}
