using System;

namespace Calnelia
{
    public static class CommandLine
    {
        /// <summary>
        /// Converts the given object to the specified type.
        /// </summary>
        /// <typeparam name="T">The type to change to.</typeparam>
        /// <returns>The converted value.</returns>
        public static T ChangeType<T>(this object obj)
        {
            return (T)Convert.ChangeType(obj, typeof(T));
        }

        /// <summary>
        /// Gets a single command line argument of the specified name.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <returns>The value of the argument.</returns>
        public static string GetArg(string name)
        {
            string[] args = Environment.GetCommandLineArgs();

            if (args == null) { return String.Empty; }

            for (int index = 0; index < args.Length; index++)
            {
                if (args[index] == name && args.Length > index + 1)
                {
                    if (args[index + 1].StartsWith("-"))
                    {
                        return null;
                    }
                    else
                    {
                        return args[index + 1];
                    }
                }
            }

            return null;
        }

		public static bool GetArg<T>(string name, ref T value)
		{
			string[] args = Environment.GetCommandLineArgs();
						
			if (args == null)
				return false;
			
			for (int index = 0; index < args.Length; index++)
			{
				if (args[index] == name && args.Length > index+1)
				{
                    if (args[index + 1].StartsWith("-"))
                    {
                        return false;
                    }

                    try
                    {
                        value = args[index + 1].ChangeType<T>();
                    }
                    catch (Exception)
                    {
                        return false;
                    }
					return true;
				}
			}
			
			return false;
		}

        /// <summary>
        /// Gets a single command line argument values of the specified name.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        /// <returns>The value array of the argument.</returns>
        public static string[] GetArgs(string name)
        {
            int startIndex = 0;
            string[] args = Environment.GetCommandLineArgs();

            if (args == null) { return null; }

            for (int index = 0; index < args.Length; index++)
            {
                if (args[index] == name && args.Length > index + 1)
                {
                    startIndex = index + 1;
                    break;
                }
            }

            if (startIndex == 0)
            {
                return null;
            }

            int endIndex = args.Length;

            for (int index = startIndex; index < args.Length; index++)
            {
                if (args[index].StartsWith("-"))
                {
                    endIndex = index;
                    break;
                }
            }

            int arraySize = endIndex - startIndex;

            if (arraySize == 0)
            {
                return null;
            }

            string[] values = new string[arraySize];

            for (int index = 0; index < arraySize; ++index)
            {
                values[index] = args[index + startIndex];
            }

            return values;
        }

        /// <summary>
        /// Returns true if the specified argument exists.
        /// </summary>
        /// <param name="name">The name of the argument.</param>
        public static bool HasArg(string name)
        {
            string[] args = Environment.GetCommandLineArgs();

            if (args == null) { return false; }

            for (int index = 0; index < args.Length; index++)
            {
                if (args[index] == name)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
