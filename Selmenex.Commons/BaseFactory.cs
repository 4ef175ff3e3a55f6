/*
 * Creates an object from a type name given as a string, in two steps: Type.GetType resolves the
 * name, then Activator.CreateInstance calls the type's public parameterless constructor. Every
 * loading, resolution or construction exception from either step is rethrown as a
 * ServiceRuntimeException. That exception carries the class name, which step failed, and the
 * original exception as its inner exception. Subclasses such as DotNetParserFactory call
 * createClass to build implementations chosen by name.
 */
using System;
using System.IO;
using System.Reflection;
using Selmenex.Commons.Session;

namespace Selmenex.Commons
{
    public abstract class BaseFactory
    {
        /// <summary>
        /// Takes a namespace-qualified name that Type.GetType can resolve, and a type that has a
        /// public parameterless constructor. The two separate try blocks let the same exception
        /// type mean different things in each step, as TargetInvocationException and
        /// ArgumentException do here.
        /// </summary>
        protected static object createClass(String className)
        {
            /* Split the process into two operations; getting the Type and
               initializing and instance of it. This allows better
               characterization of thrown exceptions (no need to catch Exception).
             */

            /*  Get the Type object for the argument className. */
            Type t;
            try
            {
                // Passing true as throwOnError makes an unknown name raise TypeLoadException
                // instead of returning null. So t is set whenever the creation step is reached.
                t = Type.GetType(className, true);
            }
            catch (ArgumentNullException e)
            {
                // ArgumentNullException derives from ArgumentException, so its catch must come
                // before the ArgumentException clause below or the compiler rejects that clause. A
                // null className ends up here.
                throw new ServiceRuntimeException("CreateClass, GetType: the class name was null", e);
            }
            catch (TargetInvocationException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: a class initializer threw an exception (class name = {0}).", className), e);
            }
            catch (TypeLoadException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: Invalid or unsupported class name ({0}).", className), e);
            }
            catch (ArgumentException e)
            {
                // Catches the remaining argument errors that GetType raises for a malformed name.
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: Invalid or unsupported class name ({0}).", className), e);
            }
            catch (FileNotFoundException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: Module containing class '{0}' or a dependency is not found.",
                                                       className), e);
            }
            catch (FileLoadException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: Module containing class '{0}' or a dependency could not be loaded.",
                                                       className), e);
            }
            catch (BadImageFormatException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, GetType: .NET version mismatch loading class '{0}'.",
                                                       className), e);
            }

            /* Create and return an instance of the class represented by Type t. */
            try
            {
                // Any type that cannot be built this way, such as one with no public parameterless
                // constructor, is reported through one of the catches below.
                return Activator.CreateInstance(t);
            }
            catch (ArgumentException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: Class '{0}' is not a closed type.", className), e);
            }
            catch (NotSupportedException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: Class '{0}' is not supported for creation.", className), e);
            }
            catch (TargetInvocationException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: The constructor for class '{0}' threw an exception.", className), e);
            }
            catch (MethodAccessException e)
            {
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: No permission to call class '{0}'s constructor.", className), e);
            }
            catch (MissingMethodException e)
            {
                // The message names this case, but a type with only non-public or parameterised
                // constructors fails here as well.
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: Class '{0}' has no default constructor.", className), e);
            }
            catch (MemberAccessException e)
            {
                // MemberAccessException is the base of MethodAccessException and
                // MissingMethodException, so it has to be caught after both. It handles whatever
                // access failure they do not.
                throw new ServiceRuntimeException(
                        String.Format("CreateClass, CreateInstance: Class '{0}' is abstract or late-bound.", className), e);
            }
        }
    }
}
