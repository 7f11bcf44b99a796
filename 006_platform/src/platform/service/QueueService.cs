/*
 * Pulls a profile out of everything that could start a game or trade: the three multiplayer match
 * queues, open challenges, pending match offers and trade invites. A null profile is ignored.
 */
using battle;
using platform.model.entity;
using platform.service.matching;
using platform.service.trade;

namespace platform.service {
    public class QueueService {
        public static void RemoveFromAllQueues(Profile p) {
            if (p == null)
                return;
            RemoveFromMpQueues(p);
            ChallengeService.CancelChallenge(p);
            MatchService.DeclineMatch(p, false);
            TradeUtil.CancelAllInvites(p);
        }

        public static void RemoveFromMpQueues(Profile p) {
            MatchService.RemoveFromQueue(Game.GameType.MP_QUICKMATCH, p);
            MatchService.RemoveFromQueue(Game.GameType.MP_RANKED, p);
            MatchService.RemoveFromQueue(Game.GameType.MP_LIMITED, p);
        }
    }
}
