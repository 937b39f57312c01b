/*
 * Scopes are spaced in tens; the Matrix levels take 31 to 34, directly under Matrix at 30.
 */
namespace Attain.Contract.Enums;

public enum FavoriteScope
{
    Undefined = 0,
    Preview = 5,
    Nested = 10,
    Rgraph = 20,
    Matrix = 30,
    MatrixL1 = 31,
    MatrixL2 = 32,
    MatrixL3 = 33,
    MatrixLX = 34,
    Link = 40,
    Network = 50,
}
