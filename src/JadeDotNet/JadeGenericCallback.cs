/*
 * Callback signature given to jomThreadJump: handle, untyped pointer, int result.
 */
namespace JadeDotNet
{
	internal unsafe delegate int JadeGenericCallback(DskHandle* pHandle, void* pParam);
}
