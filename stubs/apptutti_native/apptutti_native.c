/* Stand-in for the native analytics (DataEye, UMeng, TalkingData) that APPTUTTi.cs reaches through
 * DllImport("__Internal"): exports those seven functions and prints their arguments.
 * Built by stubs/Vendors/Vendors.csproj as lib__Internal.so beside the game, where .NET's own
 * probing for the library name "__Internal" finds it. */
#include <stdio.h>

void m_initDataEye(const char *appid) { printf("[APPTUTTi native] initDataEye %s\n", appid); fflush(stdout); }
void m_DataEyepayment(const char *orderId, double currencyAmount) { printf("[APPTUTTi native] DataEyepayment %s %.2f\n", orderId, currencyAmount); fflush(stdout); }
void m_initUMeng(const char *appkey) { printf("[APPTUTTi native] initUMeng %s\n", appkey); fflush(stdout); }
void m_Umentpayment(double currencyAmount) { printf("[APPTUTTi native] Umentpayment %.2f\n", currencyAmount); fflush(stdout); }
void m_initTalkingData(const char *appid) { printf("[APPTUTTi native] initTalkingData %s\n", appid); fflush(stdout); }
void m_onChargeRequst(const char *orderId, double currencyAmount) { printf("[APPTUTTi native] onChargeRequst %s %.2f\n", orderId, currencyAmount); fflush(stdout); }
void m_onChargeSuccess(const char *orderId) { printf("[APPTUTTi native] onChargeSuccess %s\n", orderId); fflush(stdout); }
