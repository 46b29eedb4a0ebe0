/*
 * Success-or-error result type: Result carries an error text, and Result<T> adds a value that can
 * be read only on success. The factory methods build the instances, and the constructor rejects a
 * success with a non-empty error or a failure with an empty one.
 */
using System;

namespace Tallavel.Access.DomainLogic.Miscellaneous
{
    public class Result
    {
        protected Result(bool success, string error)
        {
            // The checks compare with string.Empty, so a null error throws for success but is
            // accepted for failure, and Fail("") throws.
            if (success && error != string.Empty)
            {
                throw new InvalidOperationException();
            }

            if (!success && error == string.Empty)
            {
                throw new InvalidOperationException();
            }

            IsSuccess = success;
            Error = error;
        }

        public bool IsSuccess { get; }

        public string Error { get; private set; }

        public bool IsFailure => !IsSuccess;

        public static Result Fail(string message)
        {
            return new Result(false, message);
        }

        public static Result<T> Fail<T>(string message)
        {
            return new Result<T>(default, false, message);
        }

        public static Result Ok()
        {
            return new Result(true, string.Empty);
        }

        public static Result<T> Ok<T>(T value)
        {
            return new Result<T>(value, true, string.Empty);
        }
    }

    public class Result<T> : Result
    {
        protected internal Result(T value, bool isSuccess, string error)
            : base(isSuccess, error)
        {
            value_ = value;
        }

        public T Value
        {
            get
            {
                // Reading Value of a failure throws, even though Fail<T> stored default(T) there.
                if (!IsSuccess)
                {
                    throw new InvalidOperationException();
                }

                return value_;
            }
        }

        private readonly T value_;
    }
}
