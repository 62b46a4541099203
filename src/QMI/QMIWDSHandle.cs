/*
 * invoke ignores its input and always returns 0. Its header text is a separator line followed by
 * func_name, and dump always returns empty text.
 */
using System;

namespace RenbeLia.QMI
{
    public static class QMIWDSHandle
    {
        static string func_name = "QMIWDSHandle";

        private static String dump()
        {
            return "";
        }

        public static int invoke(Array qmi_in)
        {
            int ret = 0;
            string res =
                "============================================================================" + System.Environment.NewLine +
                String.Format("Function :  {0}", func_name) + System.Environment.NewLine;
            return ret;
        }
    }
}
