// Stand-in for the app store's billing service (not here): it always answers unpaid, unless a
// test's own call sets AnswerPaid.
using System;

namespace Store
{
    public static class Billing
    {
        /// <summary>
        /// The answer to every purchase; false (unpaid) unless a test sets it. The game never does.
        /// </summary>
        public static bool AnswerPaid;

        /// <summary>
        /// Asks the store to charge for the product; onResult gets true when it was paid.
        /// </summary>
        public static void Purchase(string productIdentifier, Action<bool> onResult)
        {
            onResult(AnswerPaid);
        }
    }
}
