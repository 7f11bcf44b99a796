/*
 * Three spectate settings with implicit values DISALLOW = 0, ALLOW = 1 and ALLOW_CHAT = 2.
 */
using platform.model.entity;

namespace platform.service.spectate {
	public enum SpectatePermission {
		DISALLOW,
		ALLOW,
		ALLOW_CHAT
	}
}
